// Stand-in for the maker's framework (LibCyretra.Web.ServicesClients): the portal's web client.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LibCyretra.Web.ServicesClients {
    public class LibWebClientBase {
        /// <summary>
        /// The names of the products the customer with this tax id has; empty when none.
        /// </summary>
        public Task<List<string>> GetProductByIdFiscalAsync(string valIdFiscal) {
            throw new NotImplementedException("Issue 4: web services.");
        }
    }
}
