// Stand-in for the order management web service and its OAuth token endpoint, so the client library can run here; not the real service.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace OemsStandIn
{
    /// <summary>
    /// One program with three parts: POST /token answers the three token flows, /ws is the
    /// websocket the sessions talk to, and /admin/* lets a caller push warnings and close codes.
    /// Settings and data come from standin-data.json beside the program, or the file --data names.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "standin-data.json");
            var data = JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();

            var tokens = new Tokens(data);
            var hub = new Hub(data, tokens);
            new OrderBook(hub);
            new Catalog(hub, data);

            var app = builder.Build();
            app.UseWebSockets();

            app.MapPost("/token", async (HttpRequest request) => tokens.Handle(await request.ReadFormAsync().ConfigureAwait(false)));

            app.Map("/ws", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    return Results.BadRequest();
                }

                var socket = await context.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false);
                await hub.Run(socket).ConfigureAwait(false);
                return Results.Empty;
            });

            app.MapPost("/admin/warning", async (HttpRequest request) =>
            {
                var body = await JsonNode.ParseAsync(request.Body).ConfigureAwait(false);
                await hub.Broadcast(new JsonObject { ["event"] = "warning", ["data"] = body }).ConfigureAwait(false);
                return Results.Ok();
            });

            app.MapPost("/admin/close", async (int code, string reason) =>
            {
                await hub.CloseAll(code, reason).ConfigureAwait(false);
                return Results.Ok();
            });

            // Each open socket hears a shutdown event, then a close with 1001, before the host stops.
            app.Lifetime.ApplicationStopping.Register(() =>
            {
                hub.Broadcast(new JsonObject { ["event"] = "shutdown" }).Wait(TimeSpan.FromSeconds(5));
                hub.CloseAll(1001, "The service is shutting down.").Wait(TimeSpan.FromSeconds(5));
            });

            app.Run();
        }
    }
}
