/*
 * Starts the ASP.NET Core web host, serving attribute-routed controllers with in-memory session
 * state and a raised form-field limit, and blocks until shutdown.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;

namespace InverterEdgeV4Core
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllers();
            builder.Services.AddDistributedMemoryCache();
            builder.Services.AddSession();
            // Form posts with more than the default 1024 fields would otherwise be rejected.
            builder.Services.Configure<FormOptions>(o => o.ValueCountLimit = 100000);
            var app = builder.Build();
            app.UseRouting();
            // Session must come before MapControllers so controllers can read it.
            app.UseSession();
            app.MapControllers();
            app.Run();
        }
    }
}
