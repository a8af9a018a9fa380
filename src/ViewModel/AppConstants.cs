/*
 * Holds constants for cloud sign-in and HTTP calls: OneDrive and Google Drive app identifiers and
 * keys, the OneDrive desktop redirect address and requested scopes, OAuth form field names, and
 * header names with their content types. The types only hold values and define no methods.
 */
using System;
using System.Security.Cryptography;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel
{
    internal class AppConstants
    {
        internal const string OneDriveClientId = "<ONEDRIVE_CLIENT_ID>";
        internal const string OneDriveClientSecret = "<ONEDRIVE_CLIENT_SECRET>";
        internal const string ReturnUrl = "https://login.live.com/oauth20_desktop.srf";
        /// <summary>
        /// The array is static readonly, which fixes only the reference; its elements can still be
        /// reassigned by any code in the assembly.
        /// </summary>
        internal static readonly string[] Scopes = new string[] { "onedrive.readwrite", "wl.offline_access", "wl.signin" };

        internal const string GoogleDriveClientId = "<GOOGLE_DRIVE_CLIENT_ID>";
        internal const string GoogleDriveClientSecret = "<GOOGLE_DRIVE_CLIENT_SECRET>";


        public static class Authentication
        {
            public const string AccessTokenKeyName = "access_token";
            public const string ClientIdKeyName = "client_id";
            public const string ClientSecretKeyName = "client_secret";
            public const string GrantTypeKeyName = "grant_type";
            /// <summary>
            /// This is the value sent for grant_type, while PasswordKeyName below is the form field
            /// that carries the password; both happen to be the same word.
            /// </summary>
            public const string PasswordGrantTypeKeyName = "password";
            public const string PasswordKeyName = "password";
            public const string UserNameKeyName = "username";
        }

        public static class Headers
        {
            /// <summary>
            /// Authentication scheme name, written in the Authorization header as this word, a
            /// space, then the token.
            /// </summary>
            public const string Bearer = "Bearer";

            public const string FormUrlEncodedContentType = "application/x-www-form-urlencoded";
            public const string JSonContentType = "application/json";
            public const string OctetStreamContentType = "application/octet-stream";

            public const string Authorization = "Authorization";

            /// <summary>
            /// Names the HTTP header that states which byte range of the whole body a request
            /// carries.
            /// </summary>
            public const string ContentRange = "Content-Range";
        }
    }
}
