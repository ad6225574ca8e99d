/*
 * Registers the AuthHub route and a plain-text root reply on the app's endpoints, returning the
 * builder so calls can chain.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Milavo.Offline.Services.SignalR.Hubs;

namespace Milavo.Offline.Services.SignalR;

public static class Extensions
{
    public static IApplicationBuilder AddHubs(this IApplicationBuilder app)
    {
        // UseEndpoints needs routing to be set up earlier in the pipeline.
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapHub<AuthHub>("/authhub");

            endpoints.MapGet("/", async context =>
            {
                await context.Response.WriteAsync("SignalR endpoints are available at /authhub");
            });
        });

        return app;
    }
}
