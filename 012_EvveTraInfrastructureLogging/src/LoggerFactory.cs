/*
 * Builds a Serilog logger that sends events to an Elasticsearch endpoint with HTTP Basic
 * authentication, using the credentials and address in LoggerConfig. The caller's setup callback
 * runs first on a new configuration. The factory then adds enrichers, level limits, an optional
 * exclusion filter and the Elasticsearch sink before creating the logger.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using EvveTra.Infrastructure.Cloud.Common;
using Elasticsearch.Net;
using Serilog;
using Serilog.Exceptions;
using Serilog.Expressions;
using Serilog.Sinks.Elasticsearch;

namespace EvveTra.Infrastructure.Logging
{
    public static class LoggerFactory
    {
        public static Serilog.Core.Logger Create(
            string minimumLogLevel,
            Settings settings,
            string excludeExpression = null,
            Action<LoggerConfiguration> setupConfig = null
            )
        {
            // Basic authentication sends the user name and password joined by a colon, then
            // Base64-encoded.
            var encodedCreds = Convert.ToBase64String(Encoding.ASCII.GetBytes(LoggerConfig.ElasticSearchLoggingUsername + ":" + LoggerConfig.ElasticSearchLoggingPassword));
            var auth = $"Basic {encodedCreds}";
            
            // The name must match a LogEventLevel member exactly, and a numeric string also
            // parses, so "2" gives Information; null or any other text falls back to Error.
            var parsedLevel = Enum.TryParse(minimumLogLevel, out Serilog.Events.LogEventLevel level);
            if (!parsedLevel) level = Serilog.Events.LogEventLevel.Error;
         
            var loggerConfiguration = new LoggerConfiguration();
            // Runs first, so the level settings below replace any minimum level the callback set.
            setupConfig?.Invoke(loggerConfiguration);
            
            // Sources whose names start with Microsoft are held to Error and above, whatever the
            // general level.
            loggerConfiguration
                .Enrich
                .FromLogContext()
                .MinimumLevel.Is(level)
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Error)
                .Enrich.WithExceptionDetails()
                .Enrich.WithProperty("TargetEnvironment",
                    settings.TargetEnvironment.ToString())
                .Enrich.WithProperty("System",
                    settings.System);

            // Events matching this Serilog.Expressions filter are dropped.
            if (excludeExpression != null) loggerConfiguration.Filter.ByExcluding(excludeExpression);

            // The Authorization header goes on every request this sink's connection makes.
            loggerConfiguration
                .WriteTo
                .Elasticsearch(new ElasticsearchSinkOptions(new Uri(LoggerConfig.ElasticSearchLoggingUri))
                {
                    IndexFormat = "logstash",
                    NumberOfReplicas = 0,
                    ModifyConnectionSettings = c => c.GlobalHeaders(new NameValueCollection
                    {
                        {"Authorization", auth}
                    }),
                    AutoRegisterTemplateVersion = AutoRegisterTemplateVersion.ESv7,
                    TypeName = null
                });

            return loggerConfiguration.CreateLogger();
        }
    }
}
