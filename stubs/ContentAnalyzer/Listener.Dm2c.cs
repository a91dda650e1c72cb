// Stand-in for the product's Content Analyzer server: regular-expression checks and entity extraction of its message queue.
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ContentAnalyzer
{
    public static partial class Listener
    {
        /// <summary>validateRegex answers the matches of regularExp in inputText; DoAnalysis those of each entity's expression in the text.</summary>
        private static void MapAnalysis(WebApplication app)
        {
            app.MapPost(Queue + "/validateRegex", (HttpContext context) =>
            {
                IFormCollection form = context.Request.Form;
                return Results.Text(new JArray(Regex.Matches(form["inputText"].ToString(), form["regularExp"].ToString()).Select(m => m.Value)).ToString(), "application/json");
            });
            app.MapGet(App + "/messagequeue/DoAnalysis", (string CEConfigParams) =>
            {
                JObject param = JObject.Parse(CEConfigParams);
                string text = (string)param["inputText"] ?? string.Empty;
                return Results.Text(new JObject((param["entities"] ?? new JArray()).Select(e => new JProperty((string)e["entityKey"],
                    new JArray(Regex.Matches(text, (string)e["regularExpression"]).Select(m => m.Value))))).ToString(), "application/json");
            });
        }
    }
}
