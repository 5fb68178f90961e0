// Stand-in for Cryptlex's LexActivator client and the licence server behind it. The client's
// local work (product, key and metadata, the offline activation request file) is done here; the
// licence server always refuses, so no licence or trial is ever activated. Status codes follow
// LexActivator's own scheme.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cryptlex
{
    public static class LexActivator
    {
        public enum PermissionFlags : uint { LA_USER = 1 }

        const int LA_OK = 0, LA_FAIL = 1, LA_E_OFFLINE_RESPONSE_FILE = 56, LA_E_LICENSE_KEY = 54,
            LA_E_ACTIVATION_NOT_FOUND = 59, LA_E_TRIAL_NOT_ALLOWED = 61;

        static string productData, productId, licenseKey;
        static readonly Dictionary<string, string> activationMetadata = new Dictionary<string, string>();
        static readonly Dictionary<string, string> trialActivationMetadata = new Dictionary<string, string>();

        public static void SetProductData(string data) => productData = data;

        public static void SetProductId(string id, PermissionFlags flags) => productId = id;

        public static void SetLicenseKey(string key) => licenseKey = key;

        public static void SetActivationMetadata(string key, string value) => activationMetadata[key] = value;

        public static void SetTrialActivationMetadata(string key, string value) => trialActivationMetadata[key] = value;

        public static int IsLicenseGenuine() => LA_FAIL;

        public static int IsTrialGenuine() => LA_FAIL;

        public static uint GetLicenseExpiryDate() => throw new LexActivatorException(LA_FAIL);

        public static uint GetTrialExpiryDate() => throw new LexActivatorException(LA_FAIL);

        public static string GetProductVersionName() => throw new LexActivatorException(LA_FAIL);

        public static int ActivateLicense() => throw new LexActivatorException(LA_E_LICENSE_KEY);

        public static int ActivateTrial() => throw new LexActivatorException(LA_E_TRIAL_NOT_ALLOWED);

        public static int DeactivateLicense() => LA_E_ACTIVATION_NOT_FOUND;

        public static int ActivateLicenseOffline(string filePath) => LA_E_OFFLINE_RESPONSE_FILE;

        public static int GenerateOfflineActivationRequest(string filePath)
        {
            if (string.IsNullOrEmpty(licenseKey)) return LA_E_LICENSE_KEY;
            var lines = new List<string> { "product_id=" + productId, "license_key=" + licenseKey };
            lines.AddRange(activationMetadata.Select(m => "metadata." + m.Key + "=" + m.Value));
            File.WriteAllLines(filePath, lines);
            return LA_OK;
        }

        public static int GenerateOfflineDeactivationRequest(string filePath) => LA_E_ACTIVATION_NOT_FOUND;
    }

    public class LexActivatorException : System.Exception
    {
        public int Code { get; }

        public LexActivatorException(int code) : base(GetErrorMessage(code)) => Code = code;

        public static string GetErrorMessage(int code)
        {
            switch (code)
            {
                case 0: return "Success.";
                case 1: return "No licence or trial is activated.";
                case 54: return "The licence server refused the licence key.";
                case 56: return "The licence server refused the offline response file.";
                case 59: return "No activation was found.";
                case 61: return "The licence server does not allow a trial.";
                default: return "LexActivator status code " + code + ".";
            }
        }
    }
}
