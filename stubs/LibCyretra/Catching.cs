// Stand-in for the maker's framework (LibCyretra.Aos.Catching, LibCyretra.Aos.UtilGen).
using System;

namespace LibCyretra.Aos.Catching {
    /// <summary>
    /// An error the user is to be told about as an alert, not as a failure.
    /// </summary>
    public class CyretraAlertException : Exception {
        public CyretraAlertException(string initMessage) : base(initMessage) {
        }
    }
}

namespace LibCyretra.Aos.UtilGen {
    /// <summary>
    /// Outcome of a process: success and the information it gives back.
    /// </summary>
    public class LibResponse {
        readonly string _Information;
        public bool Success { get; private set; }

        public LibResponse(bool initSuccess, string initInformation) {
            Success = initSuccess;
            _Information = initInformation;
        }

        public string GetInformation() {
            return _Information;
        }
    }
}
