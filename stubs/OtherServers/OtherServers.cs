// Stand-in for the other servers a run reaches: a remote CommCell's web console (api/getAnalyticsGroups, api/doWebSearch) and the web-analytics engine, answering from this program's own data file.
#:sdk Microsoft.NET.Sdk.Web
#:project ../Stubs.csproj
#:property Nullable=disable
#:property RunWorkingDirectory=$(MSBuildStartupDirectory)
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();
Store.Load(app.Configuration["data"]);

// The remote CommCell: the analytics groups its store gives the user of the forwarded session, and searches of its own index.
app.MapGet("/api/getAnalyticsGroups/", (HttpContext context, int analyticsReqType) =>
{
    JObject session = Store.Rows("sessions").FirstOrDefault(s => (string)s["token"] == context.Request.Headers["Cookie2"].ToString());
    return session == null ? Results.Unauthorized()
        : Xml(new DM2WebDB.dmSecurity().getGroupForAnalytics((string)session["userGUID"], 0, analyticsReqType, "0", "0"));
});
app.MapPost("/api/doWebSearch", async (HttpContext context) =>
{
    CVSearchReq req = (CVSearchReq)XmlManagedMsg.XMLDecoder.ReadXml(await new StreamReader(context.Request.Body).ReadToEndAsync(), new CVSearchReq());
    CVSearchResp resp = new com.pelvevel.biz.search.SearchImpl().Search(req);
    resp.queryId = Store.Setting("CommServHostName") + ":" + DateTime.UtcNow.Ticks;
    return Xml(resp);
});

// The web-analytics engine: keeps the data posted to its update handler and counts it for its query handler.
app.MapPost("/{engine}/updateHandler/{method}", async (HttpContext context, string engine, string method) =>
{
    Store.Insert("wadata", new JObject { ["engine"] = engine, ["method"] = method, ["data"] = await new StreamReader(context.Request.Body).ReadToEndAsync() });
    return Results.Text(new JObject { ["stored"] = method }.ToString());
});
app.MapGet("/{engine}/queryHandler/{method}", (string engine, string method, string _json, string datatable) =>
    Results.Text(new JObject { ["query"] = _json, ["datatable"] = datatable, ["rows"] = Store.Rows("wadata").Count(r => (string)r["engine"] == engine) }.ToString()));

app.Run();

static IResult Xml(object message)
{
    return Results.Text(XmlManagedMsg.XMLEncoder.encode(message), "application/xml");
}
