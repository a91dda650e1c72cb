// Stand-in for the product's web server: builds the host, its services, the CommServe store and the handler routes.
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.ServiceModel.Web;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Handlers.DM2;
using GALLANIX.WebServer.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Host
{
    public static partial class WebServerHost
    {
        /// <summary>The served handler classes; helpers that derive from the base are not served.</summary>
        public static readonly Type[] Handlers =
        {
            typeof(CacheUtilHandler),
            typeof(DM2MessagesHandler),
            typeof(EdiscoveryHandler),
            typeof(CVBrowse),
            typeof(DM2CloudOperations),
            typeof(IndexingGatewayHandler),
            typeof(SeaMessagesHandler),
            typeof(DM2DownloadHandler),
            typeof(WebSearch),
            typeof(MetricsUploadHandler),
            typeof(DownloadCenterMessagesHandler),
            typeof(DownloadCenterOperations),
            typeof(MLHandler),
            typeof(SeaUploadMessages),
        };

        /// <summary>Public methods that are not web calls.</summary>
        private static readonly HashSet<string> NotRoutes = new HashSet<string>
        {
            "GetLoggedInUserAndCheckCapability", "getLoggedInUserAndCheckCapability", "MethodNotAllowed"
        };

        public static WebApplicationBuilder CreateBuilder(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Configuration.AddCommandLine(args, new Dictionary<string, string> { { "--data", "CommServe:DataFile" } });
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddTransient<IXMLMessageHelperService, XMLMessageHelperService>();
            builder.Services.AddTransient<IJobManagerDbContext, JobManagerDbContext>();
            builder.Services.AddTransient<ICVClientDbContext, CVClientDbContext>();
            builder.Services.AddTransient<IWorkflowDbContext, WorkflowDbContext>();
            builder.Services.AddTransient<IWebSessionInfoService>(sp => new WebSessionInfoService(sp.GetRequiredService<IHttpContextAccessor>().HttpContext));
            builder.Services.AddTransient<CommServDBORMContext>();
            builder.Services.AddTransient<ICVIDAEntityDbContext, CVIDAEntityDbContext>();
            return builder;
        }

        public static WebApplication Build(WebApplicationBuilder builder)
        {
            WebApplication app = builder.Build();
            string dataFile = app.Configuration["CommServe:DataFile"] ?? Path.Combine(app.Environment.ContentRootPath, "commserve.json");
            CommServe.Store.Load(dataFile);
            RequestContext.Root = app.Services;
            CVBrowse.ConvertedBrowse = (request, user) => CVWebService.BrowseConverterFactory.Create(request)?.PerformOperation(user);
            CVBrowse.ConvertedCompare = (request, user, outputType) => CVWebService.BrowseConverterFactory.Create(request)?.PITCompareBrowse(user, request, outputType);
            app.MapMethods("/{handler}/{method}", new[] { "GET", "POST" }, Dispatch);
            CommServe.SolrEndpoint.Map(app);
            return app;
        }

        private static async Task Dispatch(HttpContext context, string handler, string method)
        {
            RequestContext.Services = context.RequestServices;
            WebOperationContext operation = WebOperationContext.Begin();

            Type type = Handlers.FirstOrDefault(t => t.Name == handler) ?? Handlers.FirstOrDefault(t => t.Name.Equals(handler, StringComparison.OrdinalIgnoreCase));
            List<MethodInfo> methods = type == null ? new List<MethodInfo>() : Routes(type).Where(m => m.Name == method).ToList();
            if (methods.Count == 0 && type != null)
            {
                methods = Routes(type).Where(m => m.Name.Equals(method, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            if (methods.Count == 0)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                await context.Response.WriteAsync($"No web call {handler}/{method}.");
                return;
            }

            MemoryStream body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            byte[] bodyBytes = body.ToArray();
            IQueryCollection query = context.Request.Query;
            MethodInfo target = methods.OrderByDescending(m => Filled(m, query, bodyBytes.Length > 0)).ThenBy(m => m.GetParameters().Length).First();

            object result;
            try
            {
                object instance = ActivatorUtilities.CreateInstance(context.RequestServices, type);
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && query.ContainsKey(p.Name)))
                {
                    property.SetValue(instance, ConvertSimple(query[property.Name].ToString(), property.PropertyType));
                }
                object[] arguments = Bind(target, context, bodyBytes);
                try
                {
                    result = target.Invoke(instance, arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
            }
            catch (HandlerException ex)
            {
                context.Response.StatusCode = (int)ex.StatusCode;
                await Write(context, ex.Body ?? ex.Message);
                return;
            }
            catch (DM2WebLib.CustomException ex)
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                await Write(context, new JObject { ["errorCode"] = ex.ErrorCode, ["errorMessage"] = ex.Message });
                return;
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException || ex is System.Xml.XmlException)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsync(ex.Message);
                return;
            }

            context.Response.StatusCode = (int)operation.OutgoingResponse.StatusCode;
            await Write(context, result);
        }

        private static IEnumerable<MethodInfo> Routes(Type type)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethod && !NotRoutes.Contains(m.Name)
                    && typeof(CVWebHandlerBase).IsAssignableFrom(m.DeclaringType) && m.DeclaringType != typeof(CVWebHandlerBase));
        }

        private static int Filled(MethodInfo method, IQueryCollection query, bool hasBody)
        {
            return method.GetParameters().Count(p => IsSimple(p.ParameterType) ? query.ContainsKey(p.Name) : hasBody || IsContext(p.ParameterType));
        }

        private static bool IsContext(Type type)
        {
            return type == typeof(NameValueCollection) || type == typeof(IWebSessionInfoService);
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime);
        }

        private static object[] Bind(MethodInfo method, HttpContext context, byte[] body)
        {
            IQueryCollection query = context.Request.Query;
            ParameterInfo[] parameters = method.GetParameters();
            bool bodyTaken = parameters.Any(p => !IsSimple(p.ParameterType) && !IsContext(p.ParameterType));
            JObject wrapped = WrappedBody(parameters, body, context.Request.ContentType);
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo parameter = parameters[i];
                Type type = parameter.ParameterType;
                if (wrapped != null && !IsSimple(type) && !IsContext(type))
                {
                    arguments[i] = wrapped[parameter.Name]?.ToObject(type);
                    continue;
                }
                if (IsSimple(type) && query.ContainsKey(parameter.Name))
                {
                    arguments[i] = ConvertSimple(query[parameter.Name].ToString(), type);
                }
                else if (type == typeof(string) && !bodyTaken && body.Length > 0)
                {
                    arguments[i] = System.Text.Encoding.UTF8.GetString(body);
                    bodyTaken = true;
                }
                else if (IsSimple(type))
                {
                    arguments[i] = parameter.HasDefaultValue ? parameter.DefaultValue : (type.IsValueType ? Activator.CreateInstance(type) : null);
                }
                else if (type == typeof(NameValueCollection))
                {
                    NameValueCollection values = new NameValueCollection();
                    foreach (var pair in query)
                    {
                        values[pair.Key] = pair.Value.ToString();
                    }
                    arguments[i] = values;
                }
                else if (type == typeof(IWebSessionInfoService))
                {
                    arguments[i] = context.RequestServices.GetService(typeof(IWebSessionInfoService));
                }
                else if (type == typeof(byte[]))
                {
                    arguments[i] = body;
                }
                else if (type == typeof(Stream))
                {
                    arguments[i] = new MemoryStream(body);
                }
                else if (body.Length > 0)
                {
                    arguments[i] = ConvertBody(body, type, context.Request.ContentType);
                }
            }
            return arguments;
        }

        private static object ConvertSimple(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value, true);
            }
            if (type == typeof(bool))
            {
                return value == "1" || value.Equals("on", StringComparison.OrdinalIgnoreCase) || (value != "0" && bool.Parse(value));
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(value);
            }
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static object ConvertBody(byte[] body, Type type, string contentType)
        {
            if (contentType != null && contentType.Contains("xml", StringComparison.OrdinalIgnoreCase))
            {
                return XmlManagedMsg.XMLDecoder.ReadXml(System.Text.Encoding.UTF8.GetString(body), Activator.CreateInstance(type));
            }
            string text = System.Text.Encoding.UTF8.GetString(body);
            return typeof(JToken).IsAssignableFrom(type) ? JToken.Parse(text) : JsonConvert.DeserializeObject(text, type);
        }

        private static async Task Write(HttpContext context, object result)
        {
            switch (result)
            {
                case null:
                    return;
                case string text:
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    await context.Response.WriteAsync(text);
                    return;
                case Stream stream:
                    context.Response.ContentType = "application/octet-stream";
                    await stream.CopyToAsync(context.Response.Body);
                    return;
                case byte[] bytes:
                    context.Response.ContentType = "application/octet-stream";
                    await context.Response.Body.WriteAsync(bytes);
                    return;
                default:
                    context.Response.ContentType = "application/json; charset=utf-8";
                    await context.Response.WriteAsync(result is JToken token ? token.ToString() : JsonConvert.SerializeObject(result));
                    return;
            }
        }
    }
}
