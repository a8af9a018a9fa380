// Stand-in for the maker's framework (LibCyretra.Aos.Brl): a registry of named business processes.
using System;
using System.Collections.Generic;

namespace LibCyretra.Aos.Brl {
    /// <summary>
    /// What a process is given (Content) and gives back (Result); the process calls Callback when
    /// it is done.
    /// </summary>
    public class LibBusinessProcessMessage {
        public object Content { get; set; }
        public object Result { get; set; }
        public Action Callback { get; set; }
    }

    public static class LibBusinessProcess {
        static readonly Dictionary<string, Action<LibBusinessProcessMessage>> _Processes = new Dictionary<string, Action<LibBusinessProcessMessage>>();

        public static void Register(string valName, Action<LibBusinessProcessMessage> valProcess) {
            lock (_Processes) {
                _Processes[valName] = valProcess;
            }
        }

        public static void Call(string valName, LibBusinessProcessMessage valMessage) {
            Action<LibBusinessProcessMessage> vProcess;
            lock (_Processes) {
                if (!_Processes.TryGetValue(valName, out vProcess)) {
                    throw new InvalidOperationException("El proceso " + valName + " no está registrado.");
                }
            }
            vProcess(valMessage);
        }
    }
}
