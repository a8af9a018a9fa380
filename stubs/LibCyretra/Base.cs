// Stand-in for the maker's framework (LibCyretra.Aos.Base): the members the program calls, written
// from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace LibCyretra.Aos.Base {
    public enum eAccionSR { Insertar, Modificar, Eliminar, Consultar, Imprimir, Buscar, Detail, Update, Actualizar, Autorizar, AsyGuardarCausadoQueHayan }

    public enum eProcessMessageType { SpName, ProcessWithResult }

    #region Business components
    /// <summary>
    /// Reads and writes one entity; T is the list of records a call takes or gives.
    /// </summary>
    public interface ILibBusinessComponent<T, TResult> {
        TResult GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters);
        /// <summary>
        /// Inserts, updates or deletes the records as valAction says; keys and time stamps are
        /// written back into them.
        /// </summary>
        bool DoAction(T refRecord, eAccionSR valAction);
        bool CanBeChoosen(T valRecord, eAccionSR valAction);
    }

    public interface ILibBusinessComponentWithSearch<T, TResult> : ILibBusinessComponent<T, TResult> {
        /// <summary>
        /// Every record, for the list screen.
        /// </summary>
        TResult Search();
    }

    public interface ILibBusinessMasterComponent<T, TResult> : ILibBusinessComponent<T, TResult> {
        TResult GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters, bool valUseDetail);
    }

    public interface ILibBusinessMasterComponentWithSearch<T, TResult> : ILibBusinessMasterComponent<T, TResult>, ILibBusinessComponentWithSearch<T, TResult> {
    }

    /// <summary>
    /// The rows of a detail are written by their master's component.
    /// </summary>
    public interface ILibBusinessDetailComponent<T, TResult> {
    }

    public interface ILibRpt {
    }
    #endregion //Business components

    /// <summary>
    /// Named parameters for a business component call, handed on as XML.
    /// </summary>
    public class LibGpParams {
        readonly XElement _Params = new XElement("GpParams");

        public void AddInInteger(string valName, int valValue) {
            _Params.Add(new XElement(valName, valValue));
        }

        public void AddInString(string valName, string valValue, int valLength) {
            string vValue = valValue ?? string.Empty;
            _Params.Add(new XElement(valName, vValue.Length > valLength ? vValue.Substring(0, valLength) : vValue));
        }

        public StringBuilder Get() {
            return new StringBuilder(_Params.ToString());
        }
    }

    /// <summary>
    /// A message with its sender and content.
    /// </summary>
    public class GenericMessage<T> {
        public object Sender { get; private set; }
        public T Content { get; private set; }

        public GenericMessage(object initSender, T initContent) {
            Sender = initSender;
            Content = initContent;
        }
    }

    public static class LibString {
        public static bool IsNullOrEmpty(string valText) {
            return string.IsNullOrEmpty(valText);
        }

        public static bool IsNullOrEmpty(string valText, bool valTrim) {
            return valTrim ? string.IsNullOrWhiteSpace(valText) : string.IsNullOrEmpty(valText);
        }

        /// <summary>
        /// Exact, ordinal comparison.
        /// </summary>
        public static bool S1IsEqualToS2(string valS1, string valS2) {
            return string.Equals(valS1, valS2, StringComparison.Ordinal);
        }

        public static string Replace(string valText, string valOld, string valNew) {
            return valText == null ? string.Empty : valText.Replace(valOld, valNew);
        }

        public static string SubString(string valText, int valStart, int valLength) {
            if (valText == null || valStart >= valText.Length) {
                return string.Empty;
            }
            return valText.Substring(valStart, Math.Max(0, Math.Min(valLength, valText.Length - valStart)));
        }
    }

    public static class LibConvert {
        /// <summary>
        /// "S" (sí), "Si", "True" and "1" are true; anything else is false.
        /// </summary>
        public static bool SNToBool(string valValue) {
            string vValue = (valValue ?? string.Empty).Trim().ToUpperInvariant();
            return vValue == "S" || vValue == "SI" || vValue == "SÍ" || vValue == "TRUE" || vValue == "1";
        }

        public static long ToLong(object valValue) {
            long vResult;
            return valValue != null && long.TryParse(Convert.ToString(valValue, System.Globalization.CultureInfo.InvariantCulture), out vResult) ? vResult : 0;
        }

        public static int ToInt(object valValue) {
            try {
                return Convert.ToInt32(valValue, System.Globalization.CultureInfo.InvariantCulture);
            } catch (Exception) {
                return 0;
            }
        }
    }

    public static class LibIO {
        public static bool DirExists(string valPath) {
            return !string.IsNullOrWhiteSpace(valPath) && Directory.Exists(valPath);
        }

        public static void CreateDir(string valPath) {
            Directory.CreateDirectory(valPath);
        }

        public static bool FileExists(string valPath) {
            return !string.IsNullOrWhiteSpace(valPath) && File.Exists(valPath);
        }

        public static void DeleteFile(string valPath) {
            File.Delete(valPath);
        }
    }

    public static class LibFile {
        public static bool CopyFile(string valSource, string valDestination, bool valOverwrite) {
            try {
                File.Copy(valSource, valDestination, valOverwrite);
                return true;
            } catch (IOException) {
                return false;
            } catch (UnauthorizedAccessException) {
                return false;
            }
        }
    }

    public static class LibReflection {
        /// <summary>
        /// The value of a public property; for T string, its text.
        /// </summary>
        public static T GetPropertyValue<T>(object valObject, string valPropertyName) {
            PropertyInfo vProperty = valObject.GetType().GetProperty(valPropertyName);
            object vValue = vProperty == null ? null : vProperty.GetValue(valObject, null);
            if (typeof(T) == typeof(string)) {
                return (T)(object)(vValue == null ? string.Empty : vValue.ToString());
            }
            return vValue == null ? default(T) : (T)vValue;
        }
    }

    /// <summary>
    /// DES with the framework's fixed key, as the stored SQL password uses it.
    /// </summary>
    public static class LibCryptography {
        static readonly byte[] _Key = Encoding.ASCII.GetBytes("LibCyret");
        static readonly byte[] _IV = Encoding.ASCII.GetBytes("AosBase1");

        public static string SymEncryptDES(this string valText) {
            using (DES vDes = DES.Create())
            using (ICryptoTransform vEncryptor = vDes.CreateEncryptor(_Key, _IV)) {
                byte[] vInput = Encoding.UTF8.GetBytes(valText ?? string.Empty);
                return Convert.ToBase64String(vEncryptor.TransformFinalBlock(vInput, 0, vInput.Length));
            }
        }

        public static string SymDecryptDES(this string valText) {
            using (DES vDes = DES.Create())
            using (ICryptoTransform vDecryptor = vDes.CreateDecryptor(_Key, _IV)) {
                byte[] vInput = Convert.FromBase64String(valText);
                return Encoding.UTF8.GetString(vDecryptor.TransformFinalBlock(vInput, 0, vInput.Length));
            }
        }
    }

    /// <summary>
    /// Values the program keeps in memory, by group and name.
    /// </summary>
    public class LibGlobalValues {
        public static LibGlobalValues Instance { get; } = new LibGlobalValues();
        readonly LibAppMemInfo _AppMemInfo = new LibAppMemInfo();

        public LibAppMemInfo GetAppMemInfo() {
            return _AppMemInfo;
        }
    }

    public class LibAppMemInfo {
        readonly Dictionary<string, string> _Values = new Dictionary<string, string>();

        public string GlobalValuesGetString(string valGroup, string valName) {
            lock (_Values) {
                string vValue;
                return _Values.TryGetValue(valGroup + "." + valName, out vValue) ? vValue : string.Empty;
            }
        }

        public void GlobalValuesAdd(string valGroup, string valName, string valValue) {
            lock (_Values) {
                _Values[valGroup + "." + valName] = valValue;
            }
        }
    }
}

namespace LibCyretra.Aos.Base.Report {
    public interface ILibReportInfo {
    }

    public class LibCollFieldFormatForGrid {
    }
}
