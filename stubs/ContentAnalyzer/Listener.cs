// Stand-in for the product's Content Analyzer server: the classifier calls of its preview application, one analyzer per listening port.
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace ContentAnalyzer
{
    public static partial class Listener
    {
        private const string App = "/CvContentPreviewGenApp";
        private const string Queue = App + "/rest/messagequeue";

        /// <summary>Training state per analyzer (its port) and entity ("key/id").</summary>
        public static readonly ConcurrentDictionary<string, JObject> Models = new ConcurrentDictionary<string, JObject>();

        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Configuration.AddCommandLine(args, new Dictionary<string, string> { { "--data-dir", "ContentAnalyzer:DataDir" } });
            WebApplication app = builder.Build();
            string dataDir = Path.GetFullPath(app.Configuration["ContentAnalyzer:DataDir"] ?? Path.Combine(Path.GetTempPath(), "ContentAnalyzer"));

            app.MapGet(App, () => Results.Text("OK"));
            app.MapPost(Queue + "/classifier/train/model", (HttpContext context) =>
            {
                IFormCollection form = context.Request.Form;
                string id = Id(context, form["entityKey"], form["entityId"]);
                if (Models.TryGetValue(id, out JObject model) && (string)model["status"] == "STARTED")
                {
                    return Error(StatusCodes.Status409Conflict, $"Training is already running for entity [{form["entityKey"]}].");
                }
                model = new JObject { ["entityKey"] = form["entityKey"].ToString(), ["entityId"] = form["entityId"].ToString(), ["entityName"] = form["entityName"].ToString(), ["status"] = "STARTED" };
                Models[id] = model;
                return Results.Text(model.ToString(), "application/json");
            });
            app.MapPost(Queue + "/classifier/training/cancel", (HttpContext context) =>
            {
                IFormCollection form = context.Request.Form;
                if (!Models.TryGetValue(Id(context, form["entityKey"], form["entityId"]), out JObject model) || (string)model["status"] != "STARTED")
                {
                    return Error(StatusCodes.Status404NotFound, $"No training is running for entity [{form["entityKey"]}].");
                }
                model["status"] = "CANCELLED";
                return Results.Text(model.ToString(), "application/json");
            });
            app.MapGet(Queue + "/classifier/model/{entityKey}/{entityId}", (HttpContext context, string entityKey, string entityId) =>
            {
                if (!Models.TryGetValue(Id(context, entityKey, entityId), out JObject model))
                {
                    return Error(StatusCodes.Status404NotFound, $"No model for entity [{entityKey}].");
                }
                return Results.Text(model.ToString(), "application/json");
            });
            app.MapDelete(Queue + "/classifier/model/{entityKey}/{entityId}", (HttpContext context, string entityKey, string entityId) =>
            {
                return Models.TryRemove(Id(context, entityKey, entityId), out JObject model)
                    ? Results.Text(new JObject { ["deleted"] = entityKey }.ToString(), "application/json")
                    : Error(StatusCodes.Status404NotFound, $"No model for entity [{entityKey}].");
            });
            app.MapGet(Queue + "/upload/getinfo/{entityKey}/{entityId}", (HttpContext context, string entityKey, string entityId) =>
            {
                string folder = UploadFolder(dataDir, context, entityKey, entityId);
                Directory.CreateDirectory(folder);
                return Results.Text(new JObject { ["response"] = folder }.ToString(), "application/json");
            });
            MapAnalysis(app);
            return app;
        }

        private static string Id(HttpContext context, string entityKey, string entityId)
        {
            return $"{context.Connection.LocalPort}/{entityKey}/{entityId}";
        }

        /// <summary>Where the analyzer expects the training data set of an entity.</summary>
        private static string UploadFolder(string dataDir, HttpContext context, string entityKey, string entityId)
        {
            return Path.Combine(dataDir, context.Connection.LocalPort.ToString(), $"{entityKey}_{entityId}");
        }

        private static IResult Error(int status, string message)
        {
            return Results.Text(new JObject { ["ErrorCode"] = status, ["ErrorMessage"] = message }.ToString(), "application/json", null, status);
        }
    }
}
