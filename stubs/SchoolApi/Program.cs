// Stand-in for the school's HTTP API server, which is not in this repository: an ASP.NET Core
// minimal API over an in-memory store (Data/SchoolStore*.cs), one endpoint file per area.
using SchoolApi.Data;
using SchoolApi.Endpoints;

namespace SchoolApi;

public class Program
{
    public const string DefaultUrl = "http://localhost:5080";

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Builds the app without starting it, so tests can run it in-process. Listens on
    /// http://localhost:5080 unless --urls says otherwise.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });
        // The server's own settings (users, devices, update folder); not the program's appsettings.json.
        builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "schoolapi.settings.json"), optional: true);
        builder.Configuration.AddCommandLine(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNameCaseInsensitive = true);
        builder.Services.AddSingleton(sp => new SchoolStore(builder.Configuration));

        var app = builder.Build();
        app.MapGet("/health", () => Results.Ok());
        app.MapMasterEndpoints();
        app.MapBasicEndpoints();
        app.MapDashboardEndpoints();
        app.MapAssessmentEndpoints();
        app.MapAttendanceEndpoints();
        app.MapAttendanceAutoEndpoints();
        app.MapFinanceEndpoints();
        app.MapAdminEndpoints();
        return app;
    }
}
