/*
 * Wraps the CommonLibrary web helpers with this updater's settings and logging: an inside-office
 * check and a statistics event sent after a module update. The statistics path builds a JSON
 * request in PrepareMessage and posts it only if that step produced text; exceptions in either
 * step are caught and logged, so SendInfoForStatistics reports failure only through the log.
 */
using System.Net.Http;
using Microsoft.Extensions.Options;
using Updater.Models;
using Updater.Interfaces;
using CommonLibrary.Models;
using CommonLibrary.Services;

namespace Updater.Services
{
    public class WebService
    {
        private readonly ILogger _logger;
        private readonly Settings _settings;
        private readonly HttpClient _httpClient;

        public WebService(IHttpClientFactory httpClientFactory, IOptions<Settings> settings, ILogger logger)
        {
            _settings = settings.Value;
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
        }

        public async Task<bool> InsideOfficeCheck()
        {
            _logger.Log("Inside office check");

            // This class shares its name with the CommonLibrary one, so the call is fully
            // qualified to reach the library's static helper rather than this class.
            bool insideOffice = await CommonLibrary.Services.WebService.InsideOfficeCheck(_settings.IsInsideOfficeUrl, _settings.IsInsideOfficeControlValue);

            _logger.Log($"Inside office check is completed, result - {insideOffice}");

            return insideOffice;
        }

        public async Task SendInfoForStatistics(ModuleToUpdate module)
        {
            try
            {
                string message = PrepareMessage(module);

                // An empty string is PrepareMessage's failure signal; skipping here means no
                // request is sent when building the message failed.
                if (!string.IsNullOrEmpty(message))
                {
                    _logger.Log("Send info for statistics, module name - " + module.Name);

                    var response = await CommonLibrary.Services.WebService.SendInfoForStatistics(_settings.ApiPublicUrl, message);

                    _logger.Log("Info has been sended, server response - " + response);
                }
            }
            catch (Exception ex)
            {
                _logger.Log($"Failed to send info for statistics");
                _logger.Error(ex);
            }
        }

        private string PrepareMessage(ModuleToUpdate module)
        {
            try
            {
                _logger.Log("Prepare message for statistics request, module name - " + module.Name);
                // For example dealer "D1" updating module "Core" from 1.0 to 1.1 gives "Updated D1
                // Core 1.0 to 1.1".
                var message = $"Updated {_settings.DealerID} {module.Name} {module.OldVersion} to {module.Version}";

                // The anonymous object names the server action and nests the payload; a null
                // Version is sent as an empty string.
                var request = new
                {
                    name = "AddEventLogMessage",
                    jsonData = new
                    {
                        devName = $"{_settings.DealerID} Updater v{_settings.Version}",
                        message = message,
                        version = _settings.Version ?? "",
                        apiKey = _settings.AddEventApiKey
                    }
                };

                var json = System.Text.Json.JsonSerializer.Serialize(request);

                _logger.Log("Statistics request message has been prepared - " + message);

                return json;
            }
            catch (Exception ex)
            {
                _logger.Log("Failed to prepare message for statistics request");
                _logger.Error(ex);
                return string.Empty;
            }
        }
    }
}
