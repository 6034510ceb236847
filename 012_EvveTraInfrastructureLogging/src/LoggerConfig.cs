/*
 * Holds the Elasticsearch user name, password and endpoint address that LoggerFactory reads each
 * time it builds a logger.
 */
namespace EvveTra.Infrastructure.Logging
{
    public static class LoggerConfig
    {
        public static string ElasticSearchLoggingUsername = "logger";
        public static string ElasticSearchLoggingPassword = "<ELASTICSEARCH_PASSWORD>";
        public static string ElasticSearchLoggingUri = "https://logs.example";
    }
}
