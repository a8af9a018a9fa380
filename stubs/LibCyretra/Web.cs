// Stand-in for the maker's framework (LibCyretra.Web.ServicesClients): the portal's web client. The
// portal's address is the appSetting "MiBackupServerUrl".
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LibCyretra.Aos.Cnf;
using Newtonsoft.Json;

namespace LibCyretra.Web.ServicesClients {
    public class LibWebClientBase {
        /// <summary>
        /// The names of the products the customer with this tax id has; empty when none.
        /// </summary>
        public async Task<List<string>> GetProductByIdFiscalAsync(string valIdFiscal) {
            string vUrl = LibAppSettings.ReadAppSettingsKey("MiBackupServerUrl");
            using (var vClient = new HttpClient() { BaseAddress = new Uri(vUrl.EndsWith("/") ? vUrl : vUrl + "/") }) {
                string vJson = await vClient.GetStringAsync("api/clientes/" + Uri.EscapeDataString(valIdFiscal) + "/productos");
                return JsonConvert.DeserializeObject<List<string>>(vJson) ?? new List<string>();
            }
        }
    }
}
