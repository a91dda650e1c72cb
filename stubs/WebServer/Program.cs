// Stand-in for the product's web server: serves GET/POST /{Handler}/{Method} over the handler classes of src/.
GALLANIX.WebServer.Host.WebServerHost.Build(GALLANIX.WebServer.Host.WebServerHost.CreateBuilder(args)).Run();
