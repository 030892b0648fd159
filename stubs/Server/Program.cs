// Stand-in for the app's API server host: one endpoint "/?do=<action>" plus the pictures it serves, on the --urls address.
namespace ZALDATIA.Server
{
    public static class Program
    {
        // dotnet run --project stubs/Server -- --urls http://localhost:5080 [--newest 1.1] [--oldest 1.1]
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>Starts a server with empty state in-process on url (e.g. http://127.0.0.1:5123); StopAsync ends it.</summary>
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ApplicationName = typeof(Program).Assembly.GetName().Name });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var api = new Api(app.Configuration["newest"], app.Configuration["oldest"]);
            app.MapGet("/p/{name}", api.Picture);
            app.Map("/", api.Handle);
            return app;
        }
    }
}
