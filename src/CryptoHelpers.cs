/// <summary>
/// Provides static helpers for moving key material and data through text and cryptographic
/// transforms. Bytes become text as grouped hex or as a low-bit-first Base32 form, chosen by
/// EncodeBytes and DecodeText, and every decoder first removes a fixed set of characters with
/// StripCharacters. An RSA key becomes an XML element of base64 children, a symmetric key and IV
/// are wrapped with RSA, and string dictionaries or strings are encrypted with a symmetric
/// algorithm. Two static flags, set in the static constructor and shared by every caller, steer
/// DeleteFileSafely and CreateRsaProvider.
/// </summary>
internal static class CryptoHelpers {
    /// <summary>
    /// Starts true (static constructor), so by default DeleteFileSafely lets exceptions escape.
    /// </summary>
    private static bool rethrowOnDelete;
    /// <summary>
    /// Starts false, so by default CreateRsaProvider tries the plain constructor first.
    /// </summary>
    private static bool useDefaultProvider;
    /// <summary>
    /// When true, DeleteFileSafely rethrows the original exception; when false it reports the
    /// failure through WriteTrace and returns normally.
    /// </summary>
    public static bool RethrowOnDelete {
        get {
            return rethrowOnDelete;
        }
        set {
            rethrowOnDelete = value;
        }
    }
    /// <summary>
    /// When true, CreateRsaProvider skips its first attempt and goes straight to the
    /// machine-key-store path, which throws off Windows.
    /// </summary>
    public static bool UseDefaultProvider {
        get {
            return useDefaultProvider;
        }
        set {
            useDefaultProvider = value;
        }
    }
    /// <summary>
    /// Null text hashes to 0, giving bucket "0". The hash wraps on overflow and can be negative, so
    /// the remainder can be negative too and Abs folds it back. The number is formatted with the
    /// invariant culture so the key text does not depend on the current locale.
    /// </summary>
    public static string ComputeBucketKey(string text) {
        int hash = text == null ? 0 : ComputeStringHash(text);
        int bucket = System.Math.Abs(hash % IntConstants.xrv(25));
        return bucket.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
    /// <summary>
    /// Keeps each character of text that does not occur anywhere in characters, in the original
    /// order; for example "AB-CD" with "-" gives "ABCD". Null text returns null, but characters
    /// must not be null.
    /// </summary>
    public static string StripCharacters(string text, string characters) {
        if (text == null) {
            return null;
        }
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        string source = text;
        int index = 0;
        while (index < source.Length) {
            char c = source[index];
            if (characters.IndexOf(c, 0) < 0) {
                builder.Append(c);
            }
            index++;
        }
        return builder.ToString();
    }
    /// <summary>
    /// ReadElementString consumes the whole element, which is what lets ReadRsaXml move to the next
    /// child simply by looping. Bad base64 raises FormatException.
    /// </summary>
    public static byte[] ReadBase64Element(System.Xml.XmlReader reader) {
        string text = reader.ReadElementString();
        return System.Convert.FromBase64String(StripCharacters(text, StringTable.xrp(24043)));
    }
    /// <summary>
    /// Same as the overload above, but the reader first checks the element name and throws
    /// XmlException if it differs.
    /// </summary>
    public static byte[] ReadBase64Element(System.Xml.XmlReader reader, string elementName) {
        string text = reader.ReadElementString(elementName);
        return System.Convert.FromBase64String(StripCharacters(text, StringTable.xrp(24048)));
    }
    /// <summary>
    /// Convert.ToBase64String throws on a null array, so callers must pass only fields that are
    /// set.
    /// </summary>
    public static void WriteBase64Element(System.Xml.XmlWriter writer, string elementName, byte[] value) {
        writer.WriteElementString(elementName, System.Convert.ToBase64String(value));
    }
    /// <summary>
    /// Always writes the modulus and exponent, plus the six private CRT fields when
    /// includePrivateParameters is true; ExportParameters(true) throws CryptographicException if
    /// the key has no private part. ReadRsaXml accepts the children in any order.
    /// </summary>
    public static void WriteRsaXml(System.Security.Cryptography.RSACryptoServiceProvider rsa, System.Xml.XmlWriter writer, string elementName, bool includePrivateParameters) {
        System.Security.Cryptography.RSAParameters parameters = rsa.ExportParameters(includePrivateParameters);
        writer.WriteStartElement(elementName);
        WriteBase64Element(writer, StringTable.xrp(23814), parameters.Modulus);
        WriteBase64Element(writer, StringTable.xrp(24061), parameters.Exponent);
        // In a public-only export these six fields are null, and writing them would throw in
        // WriteBase64Element.
        if (includePrivateParameters) {
            WriteBase64Element(writer, StringTable.xrp(23822), parameters.P);
            WriteBase64Element(writer, StringTable.xrp(23839), parameters.Q);
            WriteBase64Element(writer, StringTable.xrp(23816), parameters.DP);
            WriteBase64Element(writer, StringTable.xrp(23836), parameters.DQ);
            WriteBase64Element(writer, StringTable.xrp(23819), parameters.InverseQ);
            WriteBase64Element(writer, StringTable.xrp(23833), parameters.D);
        }
        writer.WriteEndElement();
    }
    /// <summary>
    /// Consumes the wrapper element and dispatches each child by name, any unrecognised child
    /// throwing InvalidOperationException with its name. Missing children leave their fields null
    /// and a repeated child overwrites the earlier value. Nothing reaches rsa until the end tag has
    /// been read, so a failed parse leaves the provider unchanged.
    /// </summary>
    public static void ReadRsaXml(System.Security.Cryptography.RSACryptoServiceProvider rsa, System.Xml.XmlReader reader, string elementName) {
        System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);
        reader.ReadStartElement(elementName);
        while (reader.IsStartElement()) {
            string name = reader.Name;
            // The length check is a cheap pre-filter. One-character names are matched by that
            // character alone; longer names are confirmed by a full string comparison after a
            // single-character test.
            if (name != null) {
                int length = name.Length;
                if (length == 1) {
                    char first = name[0];
                    if (first == IntConstants.xrv(15)) {
                        parameters.D = ReadBase64Element(reader);
                        // Each successful match ends in continue; falling out of the if-chain
                        // means the name matched nothing and reaches the throw below.
                        continue;
                    }
                    if (first == IntConstants.xrv(13)) {
                        parameters.P = ReadBase64Element(reader);
                        continue;
                    }
                    if (first == IntConstants.xrv(28)) {
                        parameters.Q = ReadBase64Element(reader);
                        continue;
                    }
                } else if (length == 2) {
                    char second = name[1];
                    if (second == IntConstants.xrv(13) && name == StringTable.xrp(23869)) {
                        parameters.DP = ReadBase64Element(reader);
                        continue;
                    }
                    if (second == IntConstants.xrv(28) && name == StringTable.xrp(23864)) {
                        parameters.DQ = ReadBase64Element(reader);
                        continue;
                    }
                } else if (length == IntConstants.xrv(7)) {
                    if (name == StringTable.xrp(23835)) {
                        parameters.Modulus = ReadBase64Element(reader);
                        continue;
                    }
                } else if (length == 8) {
                    char first = name[0];
                    if (first == IntConstants.xrv(26) && name == StringTable.xrp(23843)) {
                        parameters.Exponent = ReadBase64Element(reader);
                        continue;
                    }
                    if (first == IntConstants.xrv(27) && name == StringTable.xrp(23860)) {
                        parameters.InverseQ = ReadBase64Element(reader);
                        continue;
                    }
                }
            }
            // Reached by any child that passed none of the tests above, including a null name.
            throw new System.InvalidOperationException(string.Format(StringTable.xrp(23867), reader.Name));
        }
        // The reader must now be on the wrapper's end tag; any text or other node left there makes
        // ReadEndElement throw.
        reader.ReadEndElement();
        rsa.ImportParameters(parameters);
    }
    /// <summary>
    /// Each byte is formatted with the table's format string. A separator is appended before
    /// indices 2, 4, 6 and so on, so bytes come out in pairs: five bytes give groups of two, two
    /// and one. An empty array gives an empty string.
    /// </summary>
    public static string FormatHexBytes(byte[] bytes) {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        for (int i = 0; i < bytes.Length; i++) {
            if (i > 0 && i % 2 == 0) {
                stringBuilder.Append(StringTable.xrp(23903));
            }
            stringBuilder.Append(bytes[i].ToString(StringTable.xrp(23897), System.Globalization.CultureInfo.InvariantCulture));
        }
        return stringBuilder.ToString();
    }
    /// <summary>
    /// Separator characters are stripped first, so output from FormatHexBytes parses back. Null
    /// input or an odd remaining length raises FormatException, and so does any pair byte.Parse
    /// rejects; "0A1B" gives {0x0A, 0x1B}.
    /// </summary>
    public static byte[] ParseHexBytes(string hex) {
        string text = StripCharacters(hex, StringTable.xrp(23908));
        if (text != null && text.Length % 2 == 0) {
            byte[] bytes = new byte[PassThrough(text.Length / 2)];
            for (int i = 0; i < text.Length; i += 2) {
                string pair = text.Substring(i, 2);
                bytes[i / 2] = byte.Parse(pair, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }
            return bytes;
        }
        throw new System.FormatException(StringTable.xrp(23906));
    }
    /// <summary>
    /// Emits one alphabet character per 5 bits, taking bits least-significant first. bitPosition is
    /// the bit offset within the current byte where the next group ends. It starts at 5, covering
    /// bits 0-4; a value above 8 means the group straddles into the next byte. Five bytes yield
    /// eight characters; one byte 0xFF yields indices 31 (low five bits) and 7 (top three bits).
    /// </summary>
    public static string ToBase32String(byte[] data) {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        int bitPosition = 5;
        int byteIndex = 0;
        while (byteIndex < data.Length) {
            byte value;
            // Takes the high bits left in the current byte, then ORs in the low bits of the next
            // byte shifted above them; at the final byte only the high bits remain.
            if (bitPosition > 8) {
                value = (byte)(data[byteIndex++] >> (bitPosition - 5));
                if (byteIndex != data.Length) {
                    value = (byte)(((byte)(data[byteIndex] << (16 - bitPosition)) >> 3) | value);
                }
                bitPosition -= 3;
            } else if (bitPosition == 8) {
                value = (byte)(data[byteIndex++] >> 3);
                bitPosition -= 3;
            } else {
                // Shifting left in a byte cast drops the bits above the group, and shifting right
                // by 3 then leaves the five wanted bits.
                value = (byte)((byte)(data[byteIndex] << (8 - bitPosition)) >> 3);
                bitPosition += 5;
            }
            stringBuilder.Append(StringTable.xrp(23685)[value]);
            // A separator is added whenever the length reaches 4, 9, 14 and so on. This yields
            // groups of four characters, and the separator itself never triggers the check.
            int groupPosition = stringBuilder.Length + 1;
            if (groupPosition > 0 && groupPosition % 5 == 0) {
                stringBuilder.Append((char)IntConstants.xrv(33));
            }
        }
        // A separator after the final group would otherwise be left dangling.
        if (stringBuilder.Length > 0 && stringBuilder[stringBuilder.Length - 1] == IntConstants.xrv(33)) {
            stringBuilder.Remove(stringBuilder.Length - 1, 1);
        }
        return stringBuilder.ToString();
    }
    /// <summary>
    /// Inverts ToBase32String: separators are stripped, letters uppercased, and the output has
    /// floor(length*5/8) bytes, so 8 characters give 5 bytes and 4 give 2. Text must not be null,
    /// since StripCharacters would return null and ToUpper would then throw.
    /// </summary>
    public static byte[] FromBase32String(string text) {
        text = StripCharacters(text, StringTable.xrp(23718));
        text = text.ToUpper();
        int length = text.Length * 5 / 8;
        byte[] bytes = new byte[length];
        if (text.Length >= 3) {
            // The first two characters supply 10 bits, low character first. Each output byte takes
            // the low 8 bits of the buffer, and then 5-bit characters are added until at least 8
            // bits are buffered again or the input ends.
            int buffer = StringTable.xrp(23724).IndexOf(text[0]) | StringTable.xrp(23724).IndexOf(text[1]) << 5;
            int charIndex = 2;
            int bitsLeft = 10;
            for (int i = 0; i < bytes.Length; i++) {
                bytes[i] = (byte)buffer;
                buffer >>= 8;
                bitsLeft -= 8;
                while (bitsLeft < 8 && charIndex < text.Length) {
                    buffer |= StringTable.xrp(23724).IndexOf(text[charIndex++]) << bitsLeft;
                    bitsLeft += 5;
                }
            }
            return bytes;
        }
        // Zero or one character decodes to an empty array, because length*5/8 is 0.
        if (text.Length < 2) {
            return bytes;
        }
        // Exactly two characters give one byte; indices 31 and 7 give 31 | 7<<5 = 0xFF, matching
        // the ToBase32String example.
        bytes[0] = (byte)(StringTable.xrp(23724).IndexOf(text[0]) | StringTable.xrp(23724).IndexOf(text[1]) << 5);
        return bytes;
    }
    /// <summary>
    /// Any format other than Base32 is treated as hex; DecodeText makes the same choice so the two
    /// round-trip.
    /// </summary>
    public static string EncodeBytes(byte[] data, EncodingFormat format) {
        if (format == EncodingFormat.Base32) {
            return ToBase32String(data);
        }
        return FormatHexBytes(data);
    }
    public static byte[] DecodeText(string text, EncodingFormat format) {
        if (format == EncodingFormat.Base32) {
            return FromBase32String(text);
        }
        return ParseHexBytes(text);
    }
    /// <summary>
    /// Unless UseDefaultProvider is set, first tries the plain constructor with the table's key
    /// size and swallows any exception it throws.
    /// </summary>
    public static System.Security.Cryptography.RSACryptoServiceProvider CreateRsaProvider() {
        System.Security.Cryptography.RSACryptoServiceProvider provider = null;
        if (!UseDefaultProvider) {
            try {
                provider = new System.Security.Cryptography.RSACryptoServiceProvider(IntConstants.xrv(34));
            } catch {
            }
        }
        // Reached when the first attempt was skipped or threw. The machine-key-store path is
        // supported only on Windows, and elsewhere InvalidOperationException is thrown instead.
        if (provider == null) {
            if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                throw new System.InvalidOperationException(StringTable.xrp(23757));
            }
            System.Security.Cryptography.CspParameters cspParameters = new System.Security.Cryptography.CspParameters();
            cspParameters.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
            provider = new System.Security.Cryptography.RSACryptoServiceProvider(IntConstants.xrv(34), cspParameters);
        }
        return provider;
    }
    /// <summary>
    /// Hashes with SHA-1 and signs the hash with a null algorithm identifier; VerifyData hashes the
    /// same way so signatures from this method check out.
    /// </summary>
    public static byte[] SignData(System.Security.Cryptography.RSACryptoServiceProvider rsa, byte[] data) {
        System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create();
        byte[] hash = sha.ComputeHash(data);
        return rsa.SignHash(hash, null);
    }
    public static bool VerifyData(System.Security.Cryptography.RSACryptoServiceProvider rsa, byte[] data, byte[] signature) {
        System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create();
        byte[] hash = sha.ComputeHash(data);
        return rsa.VerifyHash(hash, null, signature);
    }
    /// <summary>
    /// Output layout before base64: a 4-byte length, the RSA-encrypted key, a 4-byte length, the
    /// RSA-encrypted IV. Encrypt with false uses PKCS#1 v1.5 padding; each encrypted block is as
    /// long as the RSA modulus in bytes.
    /// </summary>
    public static string ExportEncryptedKey(System.Security.Cryptography.RSACryptoServiceProvider rsa, System.Security.Cryptography.SymmetricAlgorithm algorithm) {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        byte[] encryptedKey = rsa.Encrypt(algorithm.Key, false);
        byte[] encryptedIv = rsa.Encrypt(algorithm.IV, false);
        int keyLength = encryptedKey.Length;
        // BitConverter uses the machine's byte order, so ImportEncryptedKey must run on a machine
        // with the same endianness.
        memoryStream.Write(System.BitConverter.GetBytes(keyLength), 0, 4);
        memoryStream.Write(encryptedKey, 0, encryptedKey.Length);
        int ivLength = encryptedIv.Length;
        memoryStream.Write(System.BitConverter.GetBytes(ivLength), 0, 4);
        memoryStream.Write(encryptedIv, 0, encryptedIv.Length);
        memoryStream.Flush();
        return System.Convert.ToBase64String(memoryStream.ToArray());
    }
    /// <summary>
    /// Reads the layout written by ExportEncryptedKey and sets Key, then IV, on symmetric. Decrypt
    /// needs the private half of the RSA key used for export.
    /// </summary>
    public static void ImportEncryptedKey(System.Security.Cryptography.RSACryptoServiceProvider rsa, System.Security.Cryptography.SymmetricAlgorithm symmetric, string encoded) {
        byte[] data = System.Convert.FromBase64String(encoded);
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(data);
        byte[] buffer = new byte[4];
        memoryStream.Read(buffer, 0, 4);
        int keyLength = System.BitConverter.ToInt32(buffer, 0);
        byte[] encryptedKey = new byte[keyLength];
        memoryStream.Read(encryptedKey, 0, keyLength);
        memoryStream.Read(buffer, 0, 4);
        int ivLength = System.BitConverter.ToInt32(buffer, 0);
        byte[] encryptedIv = new byte[ivLength];
        memoryStream.Read(encryptedIv, 0, encryptedIv.Length);
        symmetric.Key = rsa.Decrypt(encryptedKey, false);
        symmetric.IV = rsa.Decrypt(encryptedIv, false);
    }
    /// <summary>
    /// Writes a root element named from the table, then one child per entry whose name is the key's
    /// ToString and whose text is the value's ToString. Keys must therefore form valid XML names,
    /// and values must be non-null.
    /// </summary>
    public static byte[] EncryptDictionary(System.Security.Cryptography.SymmetricAlgorithm algorithm, System.Collections.Hashtable values) {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        System.Security.Cryptography.CryptoStream stream = new System.Security.Cryptography.CryptoStream(memoryStream, algorithm.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
        System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8);
        xmlTextWriter.WriteStartElement(StringTable.xrp(23793));
        foreach (System.Collections.DictionaryEntry item in values) {
            xmlTextWriter.WriteElementString(item.Key.ToString(), item.Value.ToString());
        }
        xmlTextWriter.WriteEndElement();
        // Closing the writer and then the CryptoStream flushes the final padded block into
        // memoryStream; calling ToArray before this would lose that block. ToArray still works
        // after the stream is closed.
        xmlTextWriter.Close();
        stream.Close();
        memoryStream.Flush();
        return memoryStream.ToArray();
    }
    /// <summary>
    /// Expects the root element named by its table entry, or XmlException is thrown. Every child
    /// becomes a string entry, and a repeated name keeps the last value. The key and IV must match
    /// those used by EncryptDictionary.
    /// </summary>
    public static System.Collections.Hashtable DecryptDictionary(System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] data) {
        System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data)) {
            using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(stream, algorithm.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read)) {
                using System.Xml.XmlTextReader xmlTextReader = new System.Xml.XmlTextReader(cryptoStream, System.Xml.XmlNodeType.Element, null);
                xmlTextReader.ReadStartElement(StringTable.xrp(23800));
                while (xmlTextReader.IsStartElement()) {
                    hashtable[xmlTextReader.Name] = xmlTextReader.ReadElementString();
                }
                xmlTextReader.ReadEndElement();
            }
        }
        return hashtable;
    }
    /// <summary>
    /// The whole UTF-8 text is transformed in one call, so DecryptString must receive the complete
    /// output together with the same Key, IV and padding.
    /// </summary>
    public static byte[] EncryptString(System.Security.Cryptography.SymmetricAlgorithm algorithm, string text) {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
        return algorithm.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
    }
    public static string DecryptString(System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] data) {
        byte[] bytes = algorithm.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }
    /// <summary>
    /// Tries two resource names, the assembly name plus each table suffix, and deserializes the
    /// first one found. It expects an object array holding a Hashtable at index 1. It returns the
    /// value of the first entry whose trimmed key starts with the type's full name, or null.
    /// Hashtable order is unspecified, so with several matching keys the winner is not fixed.
    /// </summary>
    [System.ObsoleteAttribute("BinaryFormatter is obsolete on .net 5")]
    internal static string ReadSerializedResource(System.Reflection.Assembly assembly, System.Type type) {
        string assemblyName = assembly.GetName().Name;
        string resourceName = assemblyName + StringTable.xrp(23559);
        System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null) {
            resourceName = assemblyName + StringTable.xrp(23573);
            stream = assembly.GetManifestResourceStream(resourceName);
        }
        string result = null;
        if (stream != null) {
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            if (formatter.Deserialize(stream) is object[] array && array[1] is System.Collections.Hashtable hashtable) {
                foreach (System.Collections.DictionaryEntry item in hashtable) {
                    if (item.Key is string key && key.Trim().IndexOf(type.FullName) == 0) {
                        result = item.Value as string;
                        break;
                    }
                }
            }
            stream.Close();
        }
        return result;
    }
    /// <summary>
    /// A missing file is a no-op. Failures are rethrown with their stack intact (throw;) while
    /// RethrowOnDelete is true; otherwise they are formatted with the path and traced.
    /// </summary>
    internal static void DeleteFileSafely(string path) {
        try {
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
        } catch (System.Exception ex) {
            if (RethrowOnDelete) {
                throw;
            }
            string message = string.Format(ErrorMessages.wae, ex.Message, path);
            WriteTrace(ErrorMessages.waf, message);
        }
    }
    /// <summary>
    /// Output happens only when the process is not user-interactive, so traces from interactive
    /// sessions are silently dropped.
    /// </summary>
    internal static void WriteTrace(string category, string message) {
        if (!System.Environment.UserInteractive) {
            System.Diagnostics.Trace.WriteLine(category + StringTable.xrp(23579) + message);
        }
    }
    /// <summary>
    /// Prefers the design-time type resolution service from the license context. If the context,
    /// service or path is absent, it falls back to the directory of the type's assembly, or to the
    /// application base directory when type is null.
    /// </summary>
    internal static string ResolveAssemblyDirectory(System.ComponentModel.LicenseContext context, System.Type type) {
        string result = null;
        if (context != null && type != null) {
            if (context.GetService(typeof(System.ComponentModel.Design.ITypeResolutionService)) is System.ComponentModel.Design.ITypeResolutionService typeResolutionService) {
                result = typeResolutionService.GetPathOfAssembly(type.Assembly.GetName());
                result = System.IO.Path.GetDirectoryName(result);
            }
        }
        if (result == null) {
            if (type == null) {
                result = System.AppDomain.CurrentDomain.BaseDirectory;
            } else {
                result = System.IO.Path.GetDirectoryName(type.Assembly.Location);
            }
        }
        return result;
    }
    internal static int PassThrough(int value) {
        return value;
    }
    /// <summary>
    /// The same reference, including two nulls, counts as equal; exactly one null counts as
    /// unequal; otherwise lengths and then each byte are compared.
    /// </summary>
    internal static bool ArrayEquals(byte[] first, byte[] second) {
        if (first == second) {
            return true;
        }
        if (first == null || second == null) {
            return false;
        }
        if (first.Length != second.Length) {
            return false;
        }
        for (int i = 0; i < first.Length; i++) {
            if (first[i] != second[i]) {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Uses the same multiply-by-33-then-XOR step as ComputeStringHash, over bytes. The result is
    /// reduced by the table's modulus, and the cast keeps the low 16 bits of the possibly negative
    /// remainder.
    /// </summary>
    internal static ushort ComputeHash16(byte[] data) {
        int hash = IntConstants.xrv(35);
        for (int i = 0; i < data.Length; i++) {
            int value = data[i];
            hash = ((hash << 5) + hash) ^ value;
        }
        hash %= IntConstants.xrv(10);
        return (ushort)hash;
    }
    /// <summary>
    /// (hash &lt;&lt; 5) + hash is hash*33, wrapping silently on overflow; for "a" with seed s the
    /// result is (s*33) ^ 97.
    /// </summary>
    private static int ComputeStringHash(string text) {
        int hash = IntConstants.xrv(35);
        for (int i = 0; i < text.Length; i++) {
            int value = text[i];
            hash = ((hash << 5) + hash) ^ value;
        }
        return hash;
    }
    static CryptoHelpers() {
        rethrowOnDelete = true;
        useDefaultProvider = false;
    }
}
