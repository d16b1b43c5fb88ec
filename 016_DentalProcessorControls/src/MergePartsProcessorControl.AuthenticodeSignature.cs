/*
 * Verifies an Authenticode signature on a PE image. PeFile reads the DOS and PE headers from a
 * stream and finds the certificate table. It extracts the embedded signature bytes and hashes the
 * image, leaving out the checksum and the certificate directory entry. VerifySignerInfo compares
 * the signer's authenticated message digest with an expected image digest, then checks the RSA
 * signature over those attributes against a matching parsed Certificate and builds a chain.
 * Certificate turns DER bytes into issuer, subject, serial, key and signature fields, and builds
 * its RSA key lazily. DecodeString supplies the strings that OIDs and names are compared with.
 */
namespace DentalProcessorControls
{
    public partial class MergePartsProcessorControl : DentalHelperLib.IProcessorControl, DentalHelperLib.INextStepOption, System.Windows.Markup.IComponentConnector
    {
        private static partial class MergePartsHelper1
        {
            /// <summary>
            /// Keeps the first content-type OID and the first message-digest node from the
            /// authenticated attributes, and fails unless the content type equals the expected
            /// string and the digest equals expectedDigest. The attributes are then re-wrapped
            /// under tag 0x31 (a DER SET) and hashed, because that is the encoding the signer
            /// signed. A certificate qualifies when each non-blank expected subject, issuer or
            /// uppercase dash-free public-key hex matches exactly, and its issuer and serial match
            /// the SignerInfo. Its key must also be longer than encryptedDigest.Length/8 bytes, for
            /// example more than 32 for a 256-byte digest. The first certificate that passes
            /// decides the result through chain.Build.
            /// </summary>
            private static bool VerifySignerInfo(MergePartsProcessorControl.MergePartsHelper1.Authenticode.Pkcs7.SignedData signedData, byte[] expectedDigest, System.Security.Cryptography.HashAlgorithm hashAlgorithm, System.Collections.Generic.List<MergePartsProcessorControl.MergePartsHelper1.Authenticode.Certificate> certificates) { string expectedSubject = DecodeString("", 25782); string expectedPublicKey = DecodeString("", 23006); string expectedIssuer = DecodeString("", 24532); string contentType = null; MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node messageDigest = null; for (int index = 0; index < signedData.SignerInfo.AuthenticatedAttributes.Count; index++) { MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node attribute = (MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node)signedData.SignerInfo.AuthenticatedAttributes[index]; string attributeOid = MergePartsProcessorControl.MergePartsHelper1.Authenticode.OidConverter.ToText(attribute[0]); if (attributeOid == DecodeString("", 31300)) { if (string.IsNullOrEmpty(contentType)) { contentType = MergePartsProcessorControl.MergePartsHelper1.Authenticode.OidConverter.ToText(attribute[1][0]); } } else if (attributeOid == DecodeString("", 16844) && messageDigest == null) { messageDigest = attribute[1][0]; } } string expectedContentType = DecodeString("", 10618); if (contentType != expectedContentType) { return false; } if (messageDigest == null) { return false; } if (!messageDigest.ValueEquals(expectedDigest)) { return false; } var hashOid = System.Security.Cryptography.CryptoConfig.MapNameToOID(hashAlgorithm.ToString().Replace("+Implementation", "Managed")); var attributeSet = new MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node((byte)0x31); foreach (MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node item in signedData.SignerInfo.AuthenticatedAttributes) { attributeSet.Add(item); } hashAlgorithm.Initialize(); byte[] attributeHash = hashAlgorithm.ComputeHash(attributeSet.GetBytes()); byte[] encryptedDigest = signedData.SignerInfo.EncryptedDigest; string issuerName = signedData.SignerInfo.IssuerName; byte[] serialNumber = signedData.SignerInfo.SerialNumber; foreach (MergePartsProcessorControl.MergePartsHelper1.Authenticode.Certificate certificate in certificates) { byte[] publicKey = certificate.PublicKey; if (string.IsNullOrWhiteSpace(expectedSubject) || string.Equals(certificate.SubjectName, expectedSubject)) { if (string.IsNullOrWhiteSpace(expectedIssuer) || string.Equals(certificate.IssuerName, expectedIssuer)) { bool issuerMatches = false; if (string.IsNullOrWhiteSpace(expectedPublicKey)) { if (MatchesIssuerAndSerial(issuerName, serialNumber, certificate)) { issuerMatches = true; } } else { string publicKeyHex = System.BitConverter.ToString(publicKey).Replace("-", string.Empty); if (string.Equals(expectedPublicKey, publicKeyHex) && MatchesIssuerAndSerial(issuerName, serialNumber, certificate)) { issuerMatches = true; } } if (issuerMatches && publicKey.Length > (encryptedDigest.Length >> 3) && ((System.Security.Cryptography.RSACryptoServiceProvider)certificate.Rsa).VerifyHash(attributeHash, hashOid, encryptedDigest)) { var chain = new MergePartsProcessorControl.MergePartsHelper1.Authenticode.CertificateChain(); chain.Clear(); chain.AddRange(certificates); return chain.Build(certificate); } } } } return false; }
            /// <summary>
            /// Reads the Base64 bytes as little-endian UTF-16 code units and subtracts key from
            /// each modulo 65536, so unit 5 with key 10 gives (5 - 10 + 65536) % 65536 = 65531. It
            /// XORs each unit with a value taken from a 31-bit linear congruential sequence. The
            /// text must begin and end with the fixed marker strings, which are removed; otherwise
            /// the method returns null.
            /// </summary>
            private static string DecodeString(string encoded, int key) { int shift = -key; byte[] bytes = System.Convert.FromBase64String(encoded); var chars = new char[bytes.Length / 2]; for (int index = 0; index < chars.Length; ++index) { chars[index] = (char)(bytes[index * 2] | (bytes[index * 2 + 1] << 8)); } var decoded = new char[chars.Length]; int seed = 1684036067; for (int position = 0; position < chars.Length; ++position) { decoded[position] = System.Convert.ToChar((((System.Convert.ToInt32(chars[position]) + shift + 0xFFFF + 1) % 0x10000) ^ (ushort)((0x10000 & seed)))); seed = ((seed * 0x41c64e6d) + 12345) & 0x7fffffff; } var text = new string(decoded); if (!text.StartsWith("eUMkJCmQh757") || !text.EndsWith("EmmpAm1553")) { return null; } return text.Substring("eUMkJCmQh757".Length, text.Length - "eUMkJCmQh757".Length - "EmmpAm1553".Length); }
            /// <summary>
            /// Reads a PE stream lazily: the first member that needs header data calls Load, and
            /// later calls reuse the offsets parsed then.
            /// </summary>
            private class PeFile
            {
                /// <summary>
                /// Holds the first 4096 bytes of the file, and ComputeHash reuses it as its read
                /// chunk, so the header bytes are gone after hashing.
                /// </summary>
                private byte[] buffer;
                private System.IO.Stream input;
                /// <summary>
                /// Set to 1 as soon as ReadHeaders has read, even when a header check then fails,
                /// so a failed load is never retried.
                /// </summary>
                private int loaded;
                /// <summary>
                /// The number of header bytes actually read; ComputeHash may lower it to the
                /// certificate or symbol-table offset.
                /// </summary>
                private int headerLength;
                private int peOffset;
                /// <summary>
                /// File offset and byte size of the certificate table, taken from its data
                /// directory entry.
                /// </summary>
                private int certificateOffset;
                private int certificateSize;
                /// <summary>
                /// The COFF PointerToSymbolTable field at peOffset + 12, used as the hash end only
                /// when there is no certificate table.
                /// </summary>
                private int symbolTableOffset;
                /// <summary>
                /// True when the optional header magic is 0x20b, which moves the data directories
                /// 16 bytes further on.
                /// </summary>
                private bool isPe32Plus;
                /// <summary>
                /// Does no I/O; the stream stays open until Close disposes it.
                /// </summary>
                internal PeFile(System.IO.Stream fs) { input = fs; loaded = 0; buffer = new byte[4096]; }
                internal void Close() { if (input != null) { input.Dispose(); input = null; } }
                /// <summary>
                /// Returns 0 when loading fails, so callers cannot tell a failure from a zero
                /// offset.
                /// </summary>
                internal int PeOffset { get { if (loaded < 1 && !Load()) { return 0; } return peOffset; } }
                internal bool Load() { if (ReadHeaders() != 0) { return false; } return true; }
                /// <summary>
                /// The return codes are 1 for no stream, 2 for fewer than 64 bytes, 3 for a missing
                /// MZ signature, -1 for a PE offset past the buffer, 4 for one past the stream, 5
                /// for a missing PE signature, and 0 for success. The certificate directory sits at
                /// optional-header offset 128 (PE32) or 144 (PE32+), that is peOffset + 24 + 128 =
                /// 152 or peOffset + 168.
                /// </summary>
                internal int ReadHeaders() { if (input == null) { return 1; } input.Position = 0; headerLength = MergePartsProcessorControl.MergePartsHelper1.ReadBytes(input, buffer, 0, buffer.Length); loaded = 1; if (headerLength < 64) { return 2; } if (System.BitConverter.ToUInt16(buffer, 0) != 0x5A4D) { return 3; } peOffset = System.BitConverter.ToInt32(buffer, 60); if (peOffset > buffer.Length) { return -1; } if (peOffset > input.Length) { return 4; } if (System.BitConverter.ToUInt32(buffer, peOffset) != 0x00004550) { return 5; } ushort magic = System.BitConverter.ToUInt16(buffer, peOffset + 24); int pe32PlusMagic = 0x20b; isPe32Plus = (magic == pe32PlusMagic); if (isPe32Plus) { certificateOffset = System.BitConverter.ToInt32(buffer, peOffset + 168); certificateSize = System.BitConverter.ToInt32(buffer, peOffset + 168 + (1 << 2)); } else { certificateOffset = System.BitConverter.ToInt32(buffer, peOffset + 152); certificateSize = System.BitConverter.ToInt32(buffer, peOffset + 156); } symbolTableOffset = System.BitConverter.ToInt32(buffer, peOffset + 12); return 0; }
                /// <summary>
                /// Skips the 8-byte WIN_CERTIFICATE header (length, revision, type). A size of 1000
                /// reads 992 bytes starting at offset + 8, and a size of 8 or less returns null.
                /// </summary>
                internal byte[] GetCertificateData() { if (loaded < 1 && !Load()) { return null; } if (certificateSize > (2 << 2)) { byte[] data = new byte[certificateSize - (2 << 2)]; input.Position = certificateOffset + (2 << 2); MergePartsProcessorControl.MergePartsHelper1.ReadBytes(input, data, 0, data.Length); return data; } return null; }
                /// <summary>
                /// Hashes the header up to the checksum at peOffset + 88 and skips its 4 bytes. It
                /// then hashes 60 (PE32) or 76 (PE32+) bytes up to the certificate directory and
                /// skips those 8 bytes, resuming at 160 or 176. The rest is hashed up to the
                /// certificate table. Without one, it hashes up to the symbol table after zeroing
                /// the symbol pointer and count, or else the whole file padded with zeros to a
                /// multiple of 8. The remaining bytes go in 4096-byte chunks: 10000 gives 2 chunks
                /// plus 1808, and 8192 gives 1 chunk plus a full 4096. A short final read returns
                /// null.
                /// </summary>
                internal byte[] ComputeHash(System.Security.Cryptography.HashAlgorithm hashAlgorithm) { if (loaded < 1 && !Load()) { return null; } input.Position = headerLength; long remaining; int padding = 0; if (certificateOffset > 0) { if (certificateOffset < headerLength) { headerLength = certificateOffset; remaining = 0; } else { remaining = certificateOffset - headerLength; } } else if (symbolTableOffset > 0) { buffer[PeOffset + 12] = 0; buffer[PeOffset + 13] = 0; buffer[PeOffset + 14] = 0; buffer[PeOffset + 15] = 0; buffer[PeOffset + 16] = 0; buffer[PeOffset + 17] = 0; buffer[PeOffset + 18] = 0; buffer[PeOffset + 19] = 0; if (symbolTableOffset < headerLength) { headerLength = symbolTableOffset; remaining = 0; } else { remaining = symbolTableOffset - headerLength; } } else { padding = (int)(input.Length & 7); if (padding > 0) { padding = 8 - padding; } remaining = input.Length - headerLength; } int offset = peOffset + 88; hashAlgorithm.TransformBlock(buffer, 0, offset, buffer, 0); offset += 4; if (isPe32Plus) { hashAlgorithm.TransformBlock(buffer, offset, 76, buffer, offset); offset += 84; } else { hashAlgorithm.TransformBlock(buffer, offset, 60, buffer, offset); offset += 0x44; } if (remaining == 0) { hashAlgorithm.TransformFinalBlock(buffer, offset, headerLength - offset); } else { hashAlgorithm.TransformBlock(buffer, offset, headerLength - offset, buffer, offset); long blocks = remaining >> 12; int lastBlock = (int)(remaining - (blocks << 12)); if (lastBlock == 0) { --blocks; lastBlock = 1 << 12; } while (blocks-- > 0) { MergePartsProcessorControl.MergePartsHelper1.ReadBytes(input, buffer, 0, buffer.Length); hashAlgorithm.TransformBlock(buffer, 0, buffer.Length, buffer, 0); } if (MergePartsProcessorControl.MergePartsHelper1.ReadBytes(input, buffer, 0, lastBlock) != lastBlock) { return null; } if (padding > 0) { hashAlgorithm.TransformBlock(buffer, 0, lastBlock, buffer, 0); hashAlgorithm.TransformFinalBlock(new byte[padding], 0, padding); } else { hashAlgorithm.TransformFinalBlock(buffer, 0, lastBlock); } } return hashAlgorithm.Hash; }
            }
            private static partial class Authenticode
            {
                internal partial class Certificate
                {
                    /// <summary>
                    /// The parsed DER tree; root[0] is the TBSCertificate that Hash digests.
                    /// </summary>
                    private MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node root;
                    private byte[] rawData;
                    private MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node issuerNode;
                    private string issuerName;
                    private string keyAlgorithmOid;
                    private byte[] keyAlgorithmParameters;
                    private MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node subjectNode;
                    private string subjectName;
                    private byte[] publicKey;
                    private byte[] signature;
                    private string signatureAlgorithmOid;
                    private byte[] signatureParameters;
                    private byte[] hash;
                    /// <summary>
                    /// Cached RSA key, built on the first Rsa read or assigned through the setter.
                    /// </summary>
                    private System.Security.Cryptography.RSA _rsa;
                    private int version;
                    /// <summary>
                    /// Stored in reverse of its DER byte order, because Parse reverses it in place.
                    /// </summary>
                    private byte[] serialNumber;
                    private byte[] issuerUniqueId;
                    private byte[] subjectUniqueId;
                    /// <summary>
                    /// Walks the TBSCertificate in order. It reads an optional [0] version, where
                    /// version = 1 + the encoded value, so an encoded 2 gives 3. Then come the
                    /// serial INTEGER, the skipped signature algorithm, the issuer, the validity,
                    /// the subject and the key info. The leading unused-bits byte is dropped from
                    /// both the public-key and signature BIT STRINGs. The optional issuer and
                    /// subject unique IDs use context tags 129 and 130. Any exception makes it
                    /// return false, and rawData is kept only on success.
                    /// </summary>
                    private bool Parse(byte[] data) { try { root = new Asn1Node(data); if (root.Tag != 0x30) { return false; } if (root[0].Tag != 0x30) { return false; } MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node tbsCertificate = root[0]; int position = 0; MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node first = root[0][position]; version = 1; if (first.Tag == 0xA0 && first.Count > 0) { version += first[0].Value[0]; position++; } MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node serial = root[0][position++]; if (serial.Tag != 0x02) { return false; } serialNumber = serial.Value; System.Array.Reverse(serialNumber, 0, serialNumber.Length); position++; issuerNode = tbsCertificate.GetChild(position++, 0x30); issuerName = MergePartsProcessorControl.MergePartsHelper1.Authenticode.DistinguishedName.Format(issuerNode); MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node validity = tbsCertificate.GetChild(position++, 0x30); _ = validity[0]; _ = validity[1]; subjectNode = tbsCertificate.GetChild(position++, 0x30); subjectName = MergePartsProcessorControl.MergePartsHelper1.Authenticode.DistinguishedName.Format(subjectNode); MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node subjectPublicKeyInfo = tbsCertificate.GetChild(position++, 0x30); MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node algorithm = subjectPublicKeyInfo.GetChild(0, 0x30); var algorithmOid = algorithm.GetChild(0, 6); keyAlgorithmOid = MergePartsProcessorControl.MergePartsHelper1.Authenticode.OidConverter.ToText(algorithmOid); var parameters = algorithm[1]; keyAlgorithmParameters = (algorithm.Count > 1) ? parameters.GetBytes() : null; var keyBits = subjectPublicKeyInfo.GetChild(1, 3); int keyLength = keyBits.Length - 1; publicKey = new byte[keyLength]; System.Buffer.BlockCopy(keyBits.Value, 1, publicKey, 0, keyLength); byte[] signatureBits = root[2].Value; signature = new byte[signatureBits.Length - 1]; System.Buffer.BlockCopy(signatureBits, 1, signature, 0, signature.Length); algorithm = root[1]; algorithmOid = algorithm.GetChild(0, 6); signatureAlgorithmOid = MergePartsProcessorControl.MergePartsHelper1.Authenticode.OidConverter.ToText(algorithmOid); parameters = algorithm[1]; if (parameters != null) { signatureParameters = parameters.GetBytes(); } else { signatureParameters = null; } var issuerUniqueIdNode = tbsCertificate.GetChild(position, 129); if (issuerUniqueIdNode != null) { position++; issuerUniqueId = issuerUniqueIdNode.Value; } var subjectUniqueIdNode = tbsCertificate.GetChild(position, 130); if (subjectUniqueIdNode != null) { position++; subjectUniqueId = subjectUniqueIdNode.Value; } rawData = (byte[])data.Clone(); return true; } catch { return false; } }
                    /// <summary>
                    /// Null data skips parsing, which leaves every field null or zero.
                    /// </summary>
                    internal Certificate(byte[] data) { if (data != null && !Parse(data)) { data = null; } }
                    /// <summary>
                    /// Removes the DER sign byte, so a 257-byte modulus beginning with 0x00 becomes
                    /// 256 bytes, a 2048-bit key.
                    /// </summary>
                    private static byte[] TrimLeadingZero(byte[] value) { if (value[0] == 0x00) { int length = value.Length - 1; byte[] trimmed = new byte[length]; System.Buffer.BlockCopy(value, 1, trimmed, 0, length); return trimmed; } return value; }
                    /// <summary>
                    /// Maps the signature-algorithm OID to a name for HashAlgorithm.Create, and
                    /// returns null for any OID it does not know.
                    /// </summary>
                    private static string GetHashAlgorithmName(string oid) { if (oid == MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 25572)) { return MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 23746); } if (oid == MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 25572)) { return MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 23746); } if (oid == MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 25572)) { return MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 23746); } return null; }
                    /// <summary>
                    /// Computed once from the DER bytes of root[0] and returned as a copy so
                    /// callers cannot change the cache. It is null when nothing was parsed or the
                    /// algorithm is unknown.
                    /// </summary>
                    internal byte[] Hash { get { if (hash == null) { if (root == null || root.Count < 1) { return null; } string hashName = GetHashAlgorithmName(signatureAlgorithmOid); if (hashName == null) { return null; } byte[] data = root[0].GetBytes(); using (System.Security.Cryptography.HashAlgorithm hasher = System.Security.Cryptography.HashAlgorithm.Create(hashName)) { hash = hasher.ComputeHash(data, 0, data.Length); } } return (byte[])hash.Clone(); } }
                    internal virtual string IssuerName { get { return issuerName; } }
                    /// <summary>
                    /// These bytes are themselves a DER SEQUENCE of modulus and exponent, which Rsa
                    /// decodes.
                    /// </summary>
                    internal virtual byte[] PublicKey { get { if (publicKey == null) { return null; } return (byte[])publicKey.Clone(); } }
                    internal virtual System.Security.Cryptography.RSA Rsa
                    {
                        get
                        {
                            string rsaOid = MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 16538);
                            // Builds a key only when none is cached and the key algorithm OID
                            // matches; otherwise it returns the cached key or null.
                            if (_rsa == null && keyAlgorithmOid == rsaOid)
                            {
                                System.Security.Cryptography.RSAParameters parameters;
                                parameters = default(System.Security.Cryptography.RSAParameters);
                                // Expects SEQUENCE { modulus INTEGER, exponent INTEGER }, and each
                                // INTEGER must have tag 2.
                                var key = new MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node(publicKey);
                                var modulus = key[0];
                                if (modulus == null || modulus.Tag != 2)
                                {
                                    return null;
                                }
                                var exponent = key[1];
                                if (exponent.Tag != 2)
                                {
                                    return null;
                                }
                                parameters.Modulus = TrimLeadingZero(modulus.Value);
                                parameters.Exponent = exponent.Value;
                                // The key size in bits is the modulus bytes times 8, so 256 bytes
                                // gives 2048.
                                int keySize = parameters.Modulus.Length << 3;
                                _rsa = new System.Security.Cryptography.RSACryptoServiceProvider(keySize);
                                _rsa.ImportParameters(parameters);
                            }
                            return _rsa;
                        }
                        set
                        {
                            // An assigned key takes precedence, because the getter builds a key
                            // only while the cache is null.
                            _rsa = value;
                        }
                    }
                    internal virtual byte[] SerialNumber { get { if (serialNumber == null) { return null; } return (byte[])serialNumber.Clone(); } }
                    internal virtual byte[] Signature { get { if (signature == null) { return null; } return (byte[])signature.Clone(); } }
                    internal virtual string SubjectName { get { return subjectName; } }
                    /// <summary>
                    /// Checks a PKCS#1 v1.5 signature of the TBSCertificate hash with the given
                    /// key, which needs a non-null hash name from GetHashAlgorithmName.
                    /// </summary>
                    internal bool VerifySignature(System.Security.Cryptography.RSA key) { System.Security.Cryptography.RSAPKCS1SignatureDeformatter deformatter = new System.Security.Cryptography.RSAPKCS1SignatureDeformatter(key); deformatter.SetHashAlgorithm(GetHashAlgorithmName(signatureAlgorithmOid)); return deformatter.VerifySignature(Hash, Signature); }
                    /// <summary>
                    /// True only when the issuer and subject strings are equal and the
                    /// certificate's own key verifies its signature; any exception gives false.
                    /// </summary>
                    internal bool IsSelfSigned { get { if (issuerName != subjectName) { return false; } try { if (Rsa != null) { return VerifySignature(Rsa); } return false; } catch { return false; } } }
                }
                internal sealed partial class DistinguishedName
                {
                    /// <summary>
                    /// A private constructor, so the class is used only through its static members.
                    /// </summary>
                    private DistinguishedName() { }
                    /// <summary>
                    /// Appends each child entry through AppendEntry and puts the separator between
                    /// entries but not after the last; a node with no children gives an empty
                    /// string.
                    /// </summary>
                    internal static string Format(MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node node) { string separator = MergePartsProcessorControl.MergePartsHelper1.DecodeString("", 10413); System.Text.StringBuilder builder = new System.Text.StringBuilder(); for (int index = 0; index < node.Count; ++index) { MergePartsProcessorControl.MergePartsHelper1.Authenticode.Asn1Node entry = node[index]; AppendEntry(builder, entry); if (index < node.Count - 1) { builder.Append(separator); } } return builder.ToString(); }
                }
            }
        }
    }
}
