public sealed class CryptoHelper {
    public CryptoHelper() {
    }
    private static string securityKey = "********";
    public static string Encrypt(string text, bool useHashing) {
        byte[] inputBytes = global::System.Text.Encoding.UTF8.GetBytes(text);
        byte[] keyBytes;
        if (useHashing) {
            global::System.Security.Cryptography.MD5CryptoServiceProvider md5 = new global::System.Security.Cryptography.MD5CryptoServiceProvider();
            keyBytes = md5.ComputeHash(global::System.Text.Encoding.UTF8.GetBytes(CryptoHelper.securityKey));
            md5.Clear();
        } else {
            keyBytes = global::System.Text.Encoding.UTF8.GetBytes(CryptoHelper.securityKey);
        }
        global::System.Security.Cryptography.TripleDESCryptoServiceProvider tripleDes = new global::System.Security.Cryptography.TripleDESCryptoServiceProvider();
        tripleDes.Key = keyBytes;
        tripleDes.Mode = global::System.Security.Cryptography.CipherMode.ECB;
        tripleDes.Padding = global::System.Security.Cryptography.PaddingMode.PKCS7;
        global::System.Security.Cryptography.ICryptoTransform transform = tripleDes.CreateEncryptor();
        byte[] resultBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
        tripleDes.Clear();
        return global::System.Convert.ToBase64String(resultBytes, 0, resultBytes.Length);
    }
    public static string Decrypt(string text, bool useHashing) {
        byte[] inputBytes = global::System.Convert.FromBase64String(text);
        byte[] keyBytes;
        if (useHashing) {
            global::System.Security.Cryptography.MD5CryptoServiceProvider md5 = new global::System.Security.Cryptography.MD5CryptoServiceProvider();
            keyBytes = md5.ComputeHash(global::System.Text.Encoding.UTF8.GetBytes(CryptoHelper.securityKey));
            md5.Clear();
        } else {
            keyBytes = global::System.Text.Encoding.UTF8.GetBytes(CryptoHelper.securityKey);
        }
        global::System.Security.Cryptography.TripleDESCryptoServiceProvider tripleDes = new global::System.Security.Cryptography.TripleDESCryptoServiceProvider();
        tripleDes.Key = keyBytes;
        tripleDes.Mode = global::System.Security.Cryptography.CipherMode.ECB;
        tripleDes.Padding = global::System.Security.Cryptography.PaddingMode.PKCS7;
        global::System.Security.Cryptography.ICryptoTransform transform = tripleDes.CreateDecryptor();
        byte[] resultBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
        tripleDes.Clear();
        return global::System.Text.Encoding.UTF8.GetString(resultBytes);
    }
}
