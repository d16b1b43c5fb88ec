/*
 * Provides the abstract base for the main CAD window, with scene, jaw, project and toolbar events,
 * counting lock objects that suppress button-state updates or the Alt-key CAD-parts feature, and a
 * large abstract surface that concrete windows implement. Each constructed window also starts a
 * one-shot background timer, and five minutes later the file of the concrete window's assembly is
 * checked on a thread-pool thread. The nested PortableExecutable reads the PE headers, extracts
 * the certificate table and hashes the file, and the nested Asn1 types parse the PKCS#7 signature
 * and X.509 certificates. Validate then checks the signed attributes, the RSA signature and a
 * certificate chain. When the check does not end in success, OnLoadingProblem starts a reporting
 * routine and a failure routine found by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DentalHelperLib;
using DentalProcessors;
using System.Text;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using DentalData;
using DentalProcessorControls.NestingControls;
using DentalProcessors.ScanQualityAssurance;
using System.Windows;
using System.IO;
using DentalProcessors.MeshProcessing;
using DentalNesting;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Reflection;
using DentalProcessorControls.ProjectNavigatorControls;
using System.Security.Cryptography;
using System.Globalization;
using System.Windows.Input;
using DentalBaseDotNet;

namespace DentalProcessorControls
{
    /// <summary>
    /// Base class for main CAD windows: the concrete members raise events and manage counters, the
    /// abstract members are supplied by a derived window, and the constructor also schedules the
    /// delayed signature check in DentalCADWindowCheck.
    /// </summary>
    public abstract class DentalCADWindow : DentalGUIHelper.PositionRememberingWindow, IDentalCADWindow, ProcessorLauncher
    {
        /// <summary>
        /// Static, so it holds the timer of the most recently constructed window; each constructor
        /// assigns a new one.
        /// </summary>
        static DispatcherTimer _ctd;

        public DentalCADWindow()
            : base()
        {
            // Background priority means the tick is handled only when the dispatcher has no more
            // urgent work, so the check does not preempt input or rendering.
            _ctd = new DispatcherTimer(DispatcherPriority.Background);
            _ctd.Tick += delegate (object sender, EventArgs e)
            {
                // Stopping before starting the work keeps the tick from repeating every interval.
                _ctd.Stop();

                // GetType() yields the runtime, derived type, so the file checked is the assembly
                // that defines the concrete window, which can differ from the assembly holding
                // this base class.
                string la = GetType().Assembly.Location;
                // Delegate BeginInvoke queues the check on a thread-pool thread, keeping file
                // reads, hashing and RSA verification off the UI thread; the return value is
                // discarded because Check starts its own follow-up when verification does not
                // succeed.
                new Action(() => DentalCADWindowCheck.Check(la)).BeginInvoke(null, null);
            };
            _ctd.Interval = TimeSpan.FromMinutes(5);
            _ctd.Start();
        }

        /// <summary>
        /// Win32 CreateFile is imported directly so the caller sets the access, sharing and
        /// disposition flags; the returned SafeFileHandle is closed when the wrapping FileStream is
        /// disposed.
        /// </summary>
        [DllImport(@"kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern SafeFileHandle CreateFile(
            String lpFileName, uint dwDesiredAccess, uint dwShareMode,
            UIntPtr lpSecurityAttributes, uint dwCreationDisposition,
            uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Verifier for the embedded signature of a PE file, with its own minimal ASN.1, X.509,
        /// PKCS#7 and chain-building code; the identifiers, names and keys it compares against come
        /// from DecodeString.
        /// </summary>
        static class DentalCADWindowCheck
        {
            /// <summary>
            /// Returns null when the file is absent or cannot be read, false on any structural,
            /// hash or signature mismatch or any exception, and true only when Validate accepts the
            /// signer; in every non-true case, null included, the outer finally queues
            /// OnLoadingProblem.
            /// </summary>
            internal static bool? Check(string assemblyLocation)
            {
                // Set just before the single successful return, so the outer finally can tell
                // success apart from each early return.
                bool verified = false;

                try
                {
                    string fileName = assemblyLocation;

                    // Declared outside the inner try so the finally below can dispose it whichever
                    // path returns.
                    MemoryStream ms = null;
                    try
                    {
                        try
                        {
                            // A missing file returns null, which still counts as unverified for
                            // the outer finally.
                            if (File.Exists(fileName) == false)
                            {
                                return null;
                            }

                            // Requests generic read (0x80000000) with read and write sharing (3)
                            // and the open-existing disposition (3), so the assembly file can be
                            // opened while it is in use; a failure to open or read lands in the
                            // catch below and yields null.
                            using (var fs = new FileStream(CreateFile(fileName,
                                                                      0x80000000u, 3u,
                                                                      new UIntPtr(fileName.ToLowerInvariant().EndsWith(@".exe")
                                                                          ? 0xEEEEEEEEu
                                                                          : 0u),
                                                                      3u, 0u,
                                                                      IntPtr.Zero),
                                                           FileAccess.Read))
                            {
                                // The whole file is copied into memory so the later parsing and
                                // hashing work on a MemoryStream, and the file handle is released
                                // as soon as the using block ends.
                                byte[] fileBytes = new byte[fs.Length];
                                fs.Read(fileBytes, 0, fileBytes.Length);
                                // The MemoryStream wraps this array and becomes the only data
                                // source once the file stream closes.
                                ms = new MemoryStream(fileBytes);
                            }
                        }
                        catch
                        {
                            return null;
                        }

                        // PortableExecutable takes the stream as its own; CloseStreamToRelease
                        // disposes it, and the finally below disposes the same MemoryStream again.
                        PortableExecutable pe = new PortableExecutable(ms);

                        // This first call into PortableExecutable triggers header validation; null
                        // means either the headers are not a valid PE image or the certificate
                        // table holds no more than its 8-byte header, and both are treated as
                        // unsigned.
                        byte[] signatureData = pe.DigitalyzeSignatureData();
                        if (signatureData == null)
                        {
                            pe.CloseStreamToRelease();
                            return false;
                        }

                        // The certificate table payload is a DER ContentInfo; its outer type must
                        // equal one decoded identifier, and the inner SignedData content must
                        // carry a second one, before any hashing is done.
                        var contentInfo = new Asn1.Pkcs7.ContentInfo(signatureData);

                        string expectedContentType = DecodeString("SCVciB3tB5mC9eGp79J", 27579);
                        if (contentInfo.ContentType != expectedContentType)
                        {
                            pe.CloseStreamToRelease();
                            return false;
                        }

                        string expectedIndirectDataType = DecodeString("veFiiBhSSjJDQ21rN96", 7934);

                        // contentInfo.Content is the [0] wrapper, which is what SignedData
                        // expects: it reads the SignedData SEQUENCE as the wrapper's first child.
                        var signedData = new Asn1.Pkcs7.SignedData(contentInfo.Content);

                        if (signedData.ContentInfo.ContentType != expectedIndirectDataType)
                        {
                            pe.CloseStreamToRelease();
                            return false;
                        }

                        // The certificate pool for Validate and for the chain comes straight from
                        // the SignedData [0] certificate set.
                        var certificates = signedData.Certificates;
                        var indirectData = signedData.ContentInfo.Content;
                        // The first child of the indirect data is a SEQUENCE whose second element
                        // is a DigestInfo, and that DigestInfo's second element is the OCTET
                        // STRING holding the file digest the signer recorded.
                        Asn1.Asn1Tag digestTag = indirectData[0][1][1];

                        HashAlgorithm hashAlgorithm = null;

                        byte[] fileHash;
                        // The digest size picks the hash: 32 bytes selects SHA-256, 48 SHA-384 and
                        // 64 SHA-512, while a 20-byte digest and any other length are rejected.
                        // For a 32-byte digest the file is rehashed with SHA-256 and later
                        // compared byte for byte.
                        switch (digestTag.Length)
                        {
                            case 20:
                                return false;
                            case 32:
                                hashAlgorithm = SHA256.Create();
                                fileHash = pe.HashCodeDataSection(hashAlgorithm);
                                break;
                            case 48:
                                hashAlgorithm = SHA384.Create();
                                fileHash = pe.HashCodeDataSection(hashAlgorithm);
                                break;
                            case 64:
                                hashAlgorithm = SHA512.Create();
                                fileHash = pe.HashCodeDataSection(hashAlgorithm);
                                break;
                            default:
                                pe.CloseStreamToRelease();
                                return false;
                        }
                        // Everything below works on the parsed ASN.1 structures and the computed
                        // hash, so the stream is no longer needed.
                        pe.CloseStreamToRelease();

                        // The file must hash to exactly the digest the signer recorded; any change
                        // to a hashed byte makes this comparison fail.
                        if (!digestTag.ValueEquals(fileHash))
                        {
                            if (hashAlgorithm != null)
                            {
                                hashAlgorithm.Dispose();
                            }
                            return false;
                        }

                        // The signed message digest covers the contents of that SEQUENCE without
                        // its own tag and length bytes, so Value rather than GetBytes is hashed,
                        // reusing the algorithm chosen above after Initialize resets its state.
                        byte[] indirectDataValue = indirectData[0].Value;
                        hashAlgorithm.Initialize();
                        byte[] contentHash = hashAlgorithm.ComputeHash(indirectDataValue);

                        // Validate checks the signed attributes against contentHash and then
                        // verifies the RSA signature and the certificate chain of the matching
                        // signer.
                        bool valid = Validate(signedData, contentHash, hashAlgorithm, certificates);

                        if (hashAlgorithm != null)
                        {
                            hashAlgorithm.Dispose();
                        }

                        if (valid)
                        {
                            verified = true;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        // Runs on every path out of the inner try, so the in-memory copy of the
                        // file is released even after a parsing exception.
                        if (ms != null)
                        {
                            ms.Dispose();
                            ms = null;
                        }
                    }
                }
                finally
                {
                    // Every outcome other than true, null included, reaches this branch, and a
                    // failure to queue the follow-up is swallowed so Check does not throw from
                    // here.
                    if (verified == false)
                    {
                        try
                        {
                            new Action(() => OnLoadingProblem(assemblyLocation)).BeginInvoke(null, null);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Runs on a thread-pool thread and searches the loaded assemblies for one whose name
            /// equals a decoded value. In that assembly it sets a public static bool property of a
            /// decoded type to true, or a field of that name when no such property exists. When a
            /// public static method taking (Exception, bool) exists there, it queues a ReportAction
            /// whose message is a decoded prefix plus the assembly path. FailureAction.Run is
            /// queued afterwards whether or not that assembly was found, and every exception is
            /// swallowed.
            /// </summary>
            static void OnLoadingProblem(string assemblyLocation)
            {
                try
                {
                    string location = assemblyLocation;

                    // FailureAction and ReportAction pass these three numbers as the int argument
                    // of methods they look up by decoded name.
                    FailureAction failureAction = new FailureAction();
                    failureAction.FirstArgument = 82191;
                    failureAction.SecondArgument = 190972;
                    failureAction.ThirdArgument = -9344;

                    // Each assembly is probed inside its own try, so an assembly whose name cannot
                    // be read does not stop the scan.
                    foreach (Assembly asmb in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        try
                        {
                            if (asmb.GetName().Name == DecodeString("nyOW9Vuq957lHratfJz", 4306))
                            {
                                Type reportType = asmb.GetType(DecodeString("VlP2pzkkT5fA1KUVld", 16302));
                                if (reportType != null)
                                {
                                    try
                                    {
                                        // The property lookup comes first; the field lookup is
                                        // used only when no public static property of that name
                                        // exists.
                                        PropertyInfo property = reportType.GetProperty(DecodeString("OeN70sgZUPXgwgkI", 30894), BindingFlags.Static | BindingFlags.Public);
                                        if (property != null)
                                        {
                                            property.SetValue(null, true);
                                        }
                                        else
                                        {
                                            FieldInfo field = reportType.GetField(DecodeString("QyaZ4P0aG5bSpKf5r4s", 6324), BindingFlags.Static | BindingFlags.Public);
                                            if (field != null)
                                            {
                                                field.SetValue(null, true);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ReportMethodHolder methodHolder = new ReportMethodHolder();
                                        // The exact parameter list (Exception, bool) is required;
                                        // without such an overload the report is skipped, but
                                        // FailureAction still runs.
                                        methodHolder.Method = reportType.GetMethod(DecodeString("XxmWFWFLavdM4F1bCd6o", 17373),
                                            BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(Exception), typeof(bool) },
                                            null);
                                        if (methodHolder.Method != null)
                                        {
                                            ReportAction reportAction = new ReportAction();
                                            reportAction.MethodHolder = methodHolder;
                                            reportAction.FailureAction = failureAction;
                                            // The checked assembly's path is appended after the
                                            // decoded prefix, so the reported text names the file
                                            // that was checked.
                                            string message = location;
                                            reportAction.Message = DecodeString("MhGVSVhS379jDpWCLT4C", 32567);
                                            reportAction.Message += message;
                                            reportAction.TypeName = DecodeString("LrRTiiAAz9jqCg0ERaS7", 28792);
                                            // Queued separately, so the report and the failure
                                            // action each run on their own thread-pool thread with
                                            // no guaranteed order between them.
                                            new Action(reportAction.Run).BeginInvoke(null, null);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Queued regardless of the outcome of the assembly search above.
                    new Action(failureAction.Run).BeginInvoke(null, null);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Matches a SignerInfo's issuer and serial to a certificate. The issuer strings, as
            /// formatted by DistinguishedName.Format, must be equal, and the serials must be equal
            /// after reversal, because Certificate.Parse reverses its serial bytes while SignerInfo
            /// keeps them as read; a signer serial {01, 02, 03} matches a certificate whose
            /// SerialNumber is {03, 02, 01}.
            /// </summary>
            static bool MatchesIssuerAndSerial(string issuerName, byte[] serialNumber, Asn1.Certificate certificate)
            {
                if (issuerName != certificate.IssuerName)
                {
                    return false;
                }

                byte[] certificateSerial = certificate.SerialNumber;
                if (serialNumber.Length != certificateSerial.Length)
                {
                    return false;
                }
                // reverseIndex walks the certificate serial from its end while i walks the signer
                // serial from its start.
                int reverseIndex = serialNumber.Length;
                for (int i = 0; i < serialNumber.Length; i++)
                {
                    if (serialNumber[i] != certificateSerial[--reverseIndex])
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Verifies the single SignerInfo: first its content-type and message-digest
            /// attributes, then the RSA signature over the re-encoded attributes, then a
            /// certificate chain from the matching certificate. It returns the chain result for the
            /// first certificate that passes the filters and whose key verifies the signature, and
            /// false when no certificate does.
            /// </summary>
            static bool Validate(Asn1.Pkcs7.SignedData signedData, byte[] contentHash, HashAlgorithm hashAlgorithm, List<Asn1.Certificate> certificates)
            {
                // When any of these three decoded expectations is null or blank, the matching
                // filter below is skipped instead of rejecting the certificate.
                string expectedSubject = DecodeString("eaTNXLPkzkVXmmcMdAs", 30844);
                string expectedPublicKey = DecodeString("xJC4ZinyOvYJ1hpdBY7Ag4", 1450);
                string expectedIssuer = DecodeString("a3oBVstbj9xRA7BPI8TFD", 1551);

                string contentType = null;
                Asn1.Asn1Tag messageDigest = null;
                // Only the first content-type attribute and the first message-digest attribute are
                // kept; later duplicates are ignored.
                for (int i = 0; i < signedData.SignerInfo.AuthenticatedAttributes.Count; i++)
                {
                    Asn1.Asn1Tag attribute = (Asn1.Asn1Tag)signedData.SignerInfo.AuthenticatedAttributes[i];
                    string attributeOid = Asn1.Oid.FromAsn1(attribute[0]);

                    if (attributeOid == DecodeString("SCVciB3tB5mC9eGp79J", 30721))
                    {
                        if (string.IsNullOrEmpty(contentType))
                        {
                            contentType = Asn1.Oid.FromAsn1(attribute[1][0]);
                        }
                    }
                    else if (attributeOid == DecodeString("K8FQyrqbeIr37UMCi", 12462) && messageDigest == null)
                    {
                        messageDigest = attribute[1][0];
                    }
                }

                string expectedContentType = DecodeString("", 2099);
                if (contentType != expectedContentType)
                {
                    return false;
                }

                // Without a message-digest attribute nothing binds the signed attributes to the
                // indirect data, so the signer is rejected.
                if (messageDigest == null)
                {
                    return false;
                }
                // The message digest must equal the hash of the indirect data contents computed in
                // Check, and that content in turn holds the file hash, so this links the signature
                // to the file bytes.
                if (!messageDigest.ValueEquals(contentHash))
                {
                    return false;
                }

                // CryptoConfig maps the hash object's type name to the OID that VerifyHash needs
                // to build the PKCS#1 DigestInfo.
                string hashOid = CryptoConfig.MapNameToOID(hashAlgorithm.ToString());
                // The signature covers the signed attributes encoded as a SET (tag 0x31), not
                // under their implicit [0] tag, so they are regathered under a new 0x31 tag and
                // GetBytes re-encodes them before hashing.
                Asn1.Asn1Tag attributeSet = new Asn1.Asn1Tag((byte)0x31);
                foreach (Asn1.Asn1Tag attribute in signedData.SignerInfo.AuthenticatedAttributes)
                {
                    attributeSet.Add(attribute);
                }
                hashAlgorithm.Initialize();
                byte[] attributesHash = hashAlgorithm.ComputeHash(attributeSet.GetBytes());

                byte[] signature = signedData.SignerInfo.Signature;

                string signerIssuer = signedData.SignerInfo.IssuerName;

                byte[] signerSerial = signedData.SignerInfo.SerialNumber;

                // Each certificate must pass the optional subject and issuer filters and must
                // match the signer's issuer and serial; when an expected public key is set, the
                // certificate's key must also equal it.
                foreach (Asn1.Certificate certificate in certificates)
                {
                    byte[] publicKey = certificate.PublicKey;
                    if (!string.IsNullOrWhiteSpace(expectedSubject) && !string.Equals(certificate.SubjectName, expectedSubject))
                    {
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(expectedIssuer) && !string.Equals(certificate.IssuerName, expectedIssuer))
                    {
                        continue;
                    }

                    bool matches = false;

                    if (string.IsNullOrWhiteSpace(expectedPublicKey))
                    {
                        if (MatchesIssuerAndSerial(signerIssuer, signerSerial, certificate))
                        {
                            matches = true;
                        }
                    }
                    else
                    {
                        // BitConverter.ToString produces pairs such as "3A-0F", so removing the
                        // dashes gives uppercase hex with no separators, "3A0F", which is the form
                        // compared with the expected key.
                        string publicKeyHex = BitConverter.ToString(publicKey).Replace(@"-", string.Empty);
                        if (string.Equals(expectedPublicKey, publicKeyHex) && MatchesIssuerAndSerial(signerIssuer, signerSerial, certificate))
                        {
                            matches = true;
                        }
                    }

                    // Requires the public key blob to be longer than one eighth of the signature
                    // length; for a 256-byte signature the key must exceed 32 bytes.
                    if (matches && publicKey.Length > signature.Length >> 3)
                    {
                        // PublicKeyRsa creates an RSACryptoServiceProvider, which is the type this
                        // cast expects; any exception here propagates to Check and becomes false.
                        RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)certificate.PublicKeyRsa;
                        if (rsa.VerifyHash(attributesHash, hashOid, signature))
                        {
                            // A fresh chain gets the SignedData certificates as its pool, and
                            // Build walks issuers from the matching certificate; its result is
                            // returned at once, so no further certificate is tried after a
                            // successful signature check.
                            var chain = new Asn1.CertificateChain();
                            chain.Unchain();
                            chain.Chain(certificates);
                            bool b = chain.Build(certificate);
                            return b;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Decodes the Base64 argument into little-endian UTF-16 code units, shifts each unit
            /// down by key modulo 65536, and combines it with a term from a linear congruential
            /// sequence advanced per unit. It then requires a fixed prefix and suffix and returns
            /// the text between them, or null when either marker is absent. A Base64 format error
            /// propagates to the caller.
            /// </summary>
            static string DecodeString(string encoded, int key)
            {
                int offset = -key;

                byte[] buffer = Convert.FromBase64String(encoded);
                // Two bytes form one char, low byte first; an odd trailing byte is ignored.
                char[] encodedChars = new char[buffer.Length / 2];
                for (int i = 0; i < encodedChars.Length; ++i)
                {
                    encodedChars[i] = (char)(buffer[i * 2] | (buffer[i * 2 + 1] << 8));
                }

                char[] decodedChars = new char[encodedChars.Length];

                int seed = 166434217;
                for (int i = 0; i < encodedChars.Length; ++i)
                {
                    // Adding Char.MaxValue + 1 (65536) before the modulo keeps the sum
                    // non-negative; a unit of 100 with key 30 gives (100 - 30 + 65536) % 65536 =
                    // 70 before the XOR term.
                    decodedChars[i] = Convert.ToChar(((Convert.ToInt32(encodedChars[i]) + offset + Convert.ToInt32(Char.MaxValue) + 1) % 65536) ^ ((ushort)(0x10000 & seed)));
                    // The sequence advances after every unit so each position gets its own term;
                    // masking with Int32.MaxValue keeps seed non-negative.
                    seed = (seed * 1103515245 + 12345) & Int32.MaxValue;
                }

                string decoded = new string(decodedChars);

                const string prefix = "oHQEThiQ45";
                const string suffix = "cnNnWQjf998";

                // The markers detect a wrong key or wrong input: a mismatch returns null instead
                // of garbled text.
                if (!decoded.StartsWith(prefix) || !decoded.EndsWith(suffix))
                {
                    return null;
                }

                return decoded.Substring(prefix.Length, decoded.Length - prefix.Length - suffix.Length);
            }

            // Holds a MS Authenticode PE file.
            class PortableExecutable
            {
                /// <summary>
                /// Holds the first 4096 bytes of the file and is reused as the read buffer while
                /// hashing, so after HashCodeDataSection its contents no longer reflect the header.
                /// </summary>
                readonly byte[] _fileData;
                Stream _fileStream;

                /// <summary>
                /// Stores the stream without reading it; validation happens on the first DataEntry,
                /// DigitalyzeSignatureData or HashCodeDataSection call.
                /// </summary>
                internal PortableExecutable(Stream s)
                {
                    _fileStream = s;

                    // Zero marks the headers as not yet validated; PESectionValidation sets it to
                    // 1 as soon as it starts.
                    _currentSection = 0;

                    _fileData = new byte[4096];
                }

                /// <summary>
                /// Disposes the stream once; later calls do nothing because the field is cleared.
                /// </summary>
                internal void CloseStreamToRelease()
                {
                    if (_fileStream != null)
                    {
                        _fileStream.Dispose();
                        _fileStream = null;
                    }
                }

                /// <summary>
                /// Offset of the optional-header checksum field from the PE signature: 4 signature
                /// bytes, plus the 20-byte COFF header, plus 64 bytes into the optional header.
                /// </summary>
                const int CheckSumFieldOffset = 88;

                /// <summary>
                /// Returns the PE header offset, or 0 when validation has not yet run and fails
                /// now.
                /// </summary>
                internal int DataEntry
                {
                    get
                    {
                        // Validation is attempted only while _currentSection is below 1; once
                        // PESectionValidation has started, later calls return _PE_offset without
                        // validating again, even if that first run returned an error.
                        if ((_currentSection < 1) && IsPE() == false)
                        {
                            return 0;
                        }
                        return _PE_offset;
                    }
                }

                /// <summary>
                /// Any nonzero code from PESectionValidation, including -1, means the stream is not
                /// treated as a PE image.
                /// </summary>
                internal bool IsPE()
                {
                    int result = PESectionValidation();
                    if (result != 0)
                    {
                        return false;
                    }
                    return true;
                }

                //All read related offsets are from here on out
                Int32 _PE_offset;
                /// <summary>
                /// Bytes actually read into _fileData; HashCodeDataSection may lower it to mark
                /// where the hashed part of the buffer ends.
                /// </summary>
                int _fileDataRead;

                /// <summary>
                /// Reads the first 4096 bytes, checks the DOS and PE signatures, and records the PE
                /// offset, the 32 or 64-bit format and the certificate table location and size.
                /// Return codes: 0 valid, 1 no stream, 2 fewer than 64 bytes, 3 no MZ, -1 PE offset
                /// beyond the buffer, 4 beyond the file, 5 no PE signature.
                /// </summary>
                internal int PESectionValidation()
                {
                    if (_fileStream == null)
                    {
                        return 1;
                    }

                    _fileStream.Position = 0;
                    _fileDataRead = _fileStream.Read(_fileData, 0, _fileData.Length);
                    _currentSection = 1;

                    // 64 bytes is the size of the DOS header, so the read at 0x3C below stays
                    // inside the data actually read.
                    if (_fileDataRead < 0x40)
                    {
                        return 2;
                    }

                    ushort MZSignature = BitConverter.ToUInt16(_fileData, 0);
                    // "MZ", 0x5A4D
                    const ushort v64x = 0x5A4D;
                    if (MZSignature != v64x)
                    {
                        return 3;
                    }

                    // The PE file offset is stored at 0x3C in the MS-DOS .exe file header
                    _PE_offset = BitConverter.ToInt32(_fileData, 0x3C);

                    // The PE header must lie inside the 4096-byte buffer because every header
                    // field is read from _fileData, not from the stream.
                    if (_PE_offset > _fileData.Length)
                    {
                        return -1;
                    }
                    if (_PE_offset > _fileStream.Length)
                    {
                        return 4;
                    }

                    // Signature is first 32-bits (4 bytes) at _pe_offset
                    // Find out if the pe signature matches "PE", 0x50450000
                    const UInt32 PE_Signature = 0x00004550;
                    if (BitConverter.ToUInt32(_fileData, _PE_offset) != PE_Signature)
                    {
                        return 5;
                    }

                    // The optional header starts 24 bytes after the PE offset (4-byte signature
                    // plus 20-byte COFF header), and its first field is the magic read into this
                    // variable.
                    ushort SectionHeaderSize;
                    // Optional header magic
                    SectionHeaderSize = BitConverter.ToUInt16(_fileData, _PE_offset + 0x18);

                    //0x010B == PE32 / 0x020B == PE32+ (64bit)
                    ushort OptionalHeaderMagic = 0x020B;

                    // Data directory entry 4, the certificate table, sits at PE offset + 0xA8 for
                    // PE32+ and + 0x98 for PE32, because the PE32+ optional header has wider
                    // fields; each entry is a 4-byte file offset followed by a 4-byte size.
                    _isPE64 = SectionHeaderSize == OptionalHeaderMagic;

                    // Different optional header sizes due to 32/64bit
                    if (_isPE64)
                    {
                        // 64-bit header, certificate table entry
                        _certificateTableOffset = BitConverter.ToInt32(_fileData, _PE_offset + 0xA8);
                        _certificateTableSize = BitConverter.ToInt32(_fileData, _PE_offset + 0xA8 + 4);
                    }
                    else
                    {
                        // 32-bit header, certificate table entry
                        _certificateTableOffset = BitConverter.ToInt32(_fileData, _PE_offset + 0x98);
                        _certificateTableSize = BitConverter.ToInt32(_fileData, _PE_offset + 0x98 + 4);
                    }

                    // Reads the 32-bit value 12 bytes after the PE offset, inside the COFF file
                    // header; HashCodeDataSection uses it only when there is no certificate table.
                    _CheckSumOffset = BitConverter.ToInt32(_fileData, _PE_offset + 12);

                    return 0;
                }

                /// <summary>
                /// Returns the certificate table payload after its 8-byte header (length, revision
                /// and certificate type), read straight from the stream: a table size of 4096
                /// yields 4088 bytes read from offset + 8. Returns null when validation fails or
                /// the size is 8 or less.
                /// </summary>
                internal byte[] DigitalyzeSignatureData()
                {
                    if ((_currentSection < 1) && IsPE() == false)
                    {
                        return null; // PE section(s) not validated
                    }

                    if (_certificateTableSize > 8)
                    {
                        byte[] dataSign = new byte[_certificateTableSize - 8];
                        _fileStream.Position = _certificateTableOffset + 8;
                        _fileStream.Read(dataSign, 0, dataSign.Length);
                        return dataSign;
                    }
                    return null;
                }

                /// <summary>
                /// Feeds the file into hashAlgorithm in the layout of Authenticode hashing: the
                /// header buffer minus the 4-byte checksum field and the 8-byte certificate table
                /// directory entry, then the rest of the file up to the certificate table. Returns
                /// the finished hash, or null when the headers fail validation or the file ends
                /// early. The algorithm passed in must be fresh, because blocks are appended to its
                /// state.
                /// </summary>
                internal byte[] HashCodeDataSection(HashAlgorithm hashAlgorithm)
                {
                    if ((_currentSection < 1) && IsPE() == false)
                    {
                        return null; // PE section(s) not validated
                    }

                    // The stream resumes right after the bytes already in _fileData; i counts how
                    // many more bytes past that point must be hashed.
                    _fileStream.Position = _fileDataRead;

                    long i;
                    int remainder = 0;

                    // When the certificate table starts inside the buffer, the buffer end is
                    // pulled back to it and nothing more is read; otherwise hashing continues up
                    // to the table, so a table at offset 10000 with 4096 bytes buffered gives i =
                    // 5904.
                    if (_certificateTableOffset > 0)
                    {
                        if (_certificateTableOffset < _fileDataRead)
                        {
                            _fileDataRead = _certificateTableOffset;
                            i = 0;
                        }
                        else
                        {
                            i = _certificateTableOffset - _fileDataRead;
                        }
                    }
                    else if (_CheckSumOffset > 0)
                    {
                        // With no certificate table but a nonzero value at PE offset + 12, the
                        // eight buffered bytes from PE offset + 12 through + 19 are zeroed before
                        // hashing, and hashing stops at that value.
                        _fileData[DataEntry + 12] = 0;
                        _fileData[DataEntry + 13] = 0;
                        _fileData[DataEntry + 14] = 0;
                        _fileData[DataEntry + 15] = 0;
                        _fileData[DataEntry + 16] = 0;
                        _fileData[DataEntry + 17] = 0;
                        _fileData[DataEntry + 18] = 0;
                        _fileData[DataEntry + 19] = 0;

                        if (_CheckSumOffset < _fileDataRead)
                        {
                            _fileDataRead = _CheckSumOffset;
                            i = 0;
                        }
                        else
                        {
                            i = _CheckSumOffset - _fileDataRead;
                        }
                    }
                    else
                    {
                        // Hash the entire file, padded to a multiple of 8 bytes
                        remainder = (int)((_fileStream.Length & 7));
                        // A 1003-byte file gives 1003 & 7 = 3, so remainder becomes 5 and five
                        // zero bytes close the hash.
                        if (remainder > 0)
                        {
                            remainder = 8 - remainder;
                        }

                        i = (_fileStream.Length - _fileDataRead);
                    }

                    // Hashes from byte 0 up to the checksum field, then steps over the 4 checksum
                    // bytes.
                    int offsetIterator = _PE_offset + CheckSumFieldOffset;

                    hashAlgorithm.TransformBlock(_fileData, 0, offsetIterator, _fileData, 0);
                    offsetIterator += 4;

                    // From the end of the checksum to the certificate directory entry is 76 bytes
                    // for PE32+ and 60 for PE32, and the iterator then jumps 84 or 68 bytes, which
                    // is that span plus the excluded 8-byte entry; for PE32+, PE+92 plus 76
                    // reaches PE+0xA8, and PE+92 plus 84 lands just past the entry.
                    if (_isPE64)
                    {
                        hashAlgorithm.TransformBlock(_fileData, offsetIterator, 76, _fileData, offsetIterator);
                        offsetIterator += 4 * 21;
                    }
                    else
                    {
                        hashAlgorithm.TransformBlock(_fileData, offsetIterator, 60, _fileData, offsetIterator);
                        offsetIterator += 4 * 17;
                    }

                    // When the hashed region ends inside the buffer, the remaining buffered bytes
                    // finish the hash and nothing more is read.
                    if (i == 0)
                    {
                        hashAlgorithm.TransformFinalBlock(_fileData, offsetIterator, _fileDataRead - offsetIterator);
                    }
                    else
                    {
                        hashAlgorithm.TransformBlock(_fileData, offsetIterator, _fileDataRead - offsetIterator, _fileData, offsetIterator);

                        // Splits i into full 4096-byte chunks and a final piece: i = 10000 gives 2
                        // chunks and 1808 bytes, while i = 8192 gives 2 and 0, which is adjusted
                        // to 1 chunk and a final 4096 so the final block is never empty.
                        long j = (i >> 12);
                        int howMuch = (int)(i - (j << 12));
                        if (howMuch == 0)
                        {
                            --j;
                            howMuch = 4096;
                        }

                        while (j-- > 0)
                        {
                            _fileStream.Read(_fileData, 0, _fileData.Length);
                            hashAlgorithm.TransformBlock(_fileData, 0, _fileData.Length, _fileData, 0);
                        }

                        // A short final read means the file is shorter than its headers claim, so
                        // no hash is returned.
                        if (_fileStream.Read(_fileData, 0, howMuch) != howMuch)
                        {
                            return null;
                        }

                        // The zero padding must come after the last file bytes, so those bytes are
                        // appended with TransformBlock and the padding closes the hash.
                        if (remainder > 0)
                        {
                            hashAlgorithm.TransformBlock(_fileData, 0, howMuch, _fileData, 0);
                            hashAlgorithm.TransformFinalBlock(new byte[remainder], 0, remainder);
                        }
                        else
                        {
                            hashAlgorithm.TransformFinalBlock(_fileData, 0, howMuch);
                        }
                    }

                    // Hash is available only after TransformFinalBlock, which every path reaching
                    // this line has called.
                    return hashAlgorithm.Hash;
                }

                Int32 _CheckSumOffset;

                /// <summary>
                /// Value read from PE offset + 12; used as a hashing end point only when there is
                /// no certificate table.
                /// </summary>
                bool _isPE64;

                /// <summary>
                /// Certificate table file offset and size from data directory entry 4; both are
                /// zero when that entry is empty.
                /// </summary>
                int _certificateTableOffset;

                Int32 _certificateTableSize;
                /// <summary>
                /// 0 before validation starts and 1 afterwards, whatever the outcome.
                /// </summary>
                int _currentSection;
            }

            /// <summary>
            /// Minimal DER reader and writer plus the X.509, PKCS#7 and chain logic built on it;
            /// the parsing code mostly returns null or leaves fields unset instead of throwing.
            /// </summary>
            static class Asn1
            {
                /// <summary>
                /// Parsed X.509 certificate; the constructor ignores Parse's result, so a failed
                /// parse leaves names and keys null instead of throwing.
                /// </summary>
                internal class Certificate
                {
                    /// <summary>
                    /// The whole parsed certificate; TbsHash re-encodes its first child.
                    /// </summary>
                    Asn1Tag _asn1;
                    byte[] _rawData;
                    Asn1Tag _issuerTag;
                    string _issuerName;
                    string _publicKeyAlgorithmOid;
                    byte[] _publicKeyParameters;
                    Asn1Tag _subjectTag;
                    string _subjectName;
                    byte[] _publicKey;
                    byte[] _signature;
                    string _signatureAlgorithmOid;
                    byte[] _signatureAlgorithmParameters;
                    byte[] _tbsHash;
                    RSA _rsa;
                    int _version;
                    byte[] _serialNumber;
                    byte[] _issuerUniqueId;
                    byte[] _subjectUniqueId;

                    /// <summary>
                    /// Walks the TBSCertificate in order: optional [0] version, serial, signature
                    /// algorithm (skipped), issuer, validity, subject and public-key info. It then
                    /// reads the outer signature algorithm and signature, and finally the optional
                    /// issuer and subject unique IDs. Any exception returns false, keeping whatever
                    /// fields were set so far.
                    /// </summary>
                    bool Parse(byte[] data)
                    {
                        try
                        {
                            _asn1 = new Asn1Tag(data);

                            if (_asn1.Tag != 0x30)
                                return false;
                            if (_asn1[0].Tag != 0x30)
                                return false;

                            Asn1Tag tbsCertificate = _asn1[0];

                            int position = 0;

                            Asn1Tag versionTag = _asn1[0][position];
                            // Version defaults to 1 when the [0] tag is absent; a present tag
                            // holds the zero-based value, so an encoded 2 gives version 3.
                            _version = 1;

                            if (versionTag.Tag == 0xA0 && versionTag.Count > 0)
                            {
                                _version += versionTag[0].Value[0];
                                ++position;
                            }

                            Asn1Tag serialTag = _asn1[0][position++];

                            if (serialTag.Tag != 0x02)
                                return false;

                            _serialNumber = serialTag.Value;

                            // The stored serial is reversed from its encoded order; SerialNumber
                            // returns it that way, and MatchesIssuerAndSerial compares against it
                            // in reverse.
                            Array.Reverse(_serialNumber, 0, _serialNumber.Length);

                            // Skips the signature algorithm inside the TBSCertificate; the outer
                            // copy is read further down.
                            ++position;

                            _issuerTag = tbsCertificate.GetSubTag(position++, 0x30);

                            _issuerName = DistinguishedName.Format(_issuerTag);

                            Asn1Tag validity = tbsCertificate.GetSubTag(position++, 0x30);

                            _ = validity[0];
                            _ = validity[1];

                            _subjectTag = tbsCertificate.GetSubTag(position++, 0x30);

                            _subjectName = DistinguishedName.Format(_subjectTag);

                            Asn1Tag publicKeyInfo = tbsCertificate.GetSubTag(position++, 0x30);

                            Asn1Tag algorithm = publicKeyInfo.GetSubTag(0, 0x30);

                            Asn1Tag algorithmOid = algorithm.GetSubTag(0, 0x06);

                            _publicKeyAlgorithmOid = Oid.FromAsn1(algorithmOid);

                            Asn1Tag parameters = algorithm[1];

                            _publicKeyParameters = algorithm.Count > 1 ? parameters.GetBytes() : null;

                            Asn1Tag publicKeyBits = publicKeyInfo.GetSubTag(1, 0x03);

                            // A BIT STRING's first content byte counts unused bits, so it is
                            // dropped from the key here and from the signature below.
                            int keyLength = publicKeyBits.Length - 1;
                            _publicKey = new byte[keyLength];
                            Buffer.BlockCopy(publicKeyBits.Value, 1, _publicKey, 0, keyLength);

                            // The outer certificate is SEQUENCE { TBSCertificate, signature
                            // algorithm, signature }, hence the indexes 0, 1 and 2.
                            byte[] signatureBits = _asn1[2].Value;

                            _signature = new byte[signatureBits.Length - 1];
                            Buffer.BlockCopy(signatureBits, 1, _signature, 0, _signature.Length);

                            algorithm = _asn1[1];
                            algorithmOid = algorithm.GetSubTag(0, 0x06);

                            _signatureAlgorithmOid = Oid.FromAsn1(algorithmOid);

                            parameters = algorithm[1];
                            _signatureAlgorithmParameters = parameters != null ? parameters.GetBytes() : null;

                            // GetSubTag returns null when the tag at that position differs, so an
                            // absent optional ID just leaves its field null.
                            Asn1Tag issuerUniqueId = tbsCertificate.GetSubTag(position, 0x81);
                            if (issuerUniqueId != null)
                            {
                                position++;

                                _issuerUniqueId = issuerUniqueId.Value;
                            }

                            Asn1Tag subjectUniqueId = tbsCertificate.GetSubTag(position, 0x82);
                            if (subjectUniqueId != null)
                            {
                                position++;

                                _subjectUniqueId = subjectUniqueId.Value;
                            }

                            // The raw bytes are cloned only after the whole parse succeeds.
                            _rawData = (byte[])data.Clone();

                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    internal Certificate(byte[] data)
                    {
                        if (data != null)
                        {
                            Parse(data);
                        }
                    }

                    /// <summary>
                    /// Drops one leading zero byte, which DER adds to keep a positive INTEGER's
                    /// high bit clear; a 257-byte modulus beginning with 0 becomes 256 bytes. The
                    /// array must not be empty.
                    /// </summary>
                    static byte[] StripLeadingZero(byte[] value)
                    {
                        if (value[0] == 0)
                        {
                            int length = value.Length - 1;
                            byte[] stripped = new byte[length];
                            Buffer.BlockCopy(value, 1, stripped, 0, length);
                            return stripped;
                        }
                        return value;
                    }

                    static string OidToHashName(string oid)
                    {
                        if (oid == DecodeString("", 16219))
                        {
                            return DecodeString("", 5997);
                        }
                        return null;
                    }

                    /// <summary>
                    /// Hash of the DER TBSCertificate, computed once with the algorithm named for
                    /// the signature OID and then cached; a clone is returned so callers cannot
                    /// change the cache. Null when the certificate did not parse or the OID has no
                    /// hash name.
                    /// </summary>
                    internal byte[] TbsHash
                    {
                        get
                        {
                            if (_tbsHash == null)
                            {
                                if (_asn1 == null || _asn1.Count < 1)
                                    return null;

                                string hashName = OidToHashName(_signatureAlgorithmOid);
                                if (hashName == null)
                                    return null;

                                byte[] tbsBytes = _asn1[0].GetBytes();

                                using (var hash = HashAlgorithm.Create(hashName))
                                {
                                    _tbsHash = hash.ComputeHash(tbsBytes, 0, tbsBytes.Length);
                                }
                            }
                            return (byte[])_tbsHash.Clone();
                        }
                    }

                    internal virtual string IssuerName
                    {
                        get
                        {
                            return _issuerName;
                        }
                    }

                    internal virtual byte[] PublicKey
                    {
                        get
                        {
                            return _publicKey == null ? null : (byte[])_publicKey.Clone();
                        }
                    }

                    /// <summary>
                    /// Builds an RSA key on first use from the public-key BIT STRING, parsed as
                    /// SEQUENCE { modulus, exponent }, and caches it; returns null when the
                    /// algorithm OID differs and nothing was assigned through the setter. The key
                    /// size in bits is the stripped modulus length times 8, so 256 bytes give 2048.
                    /// </summary>
                    internal virtual RSA PublicKeyRsa
                    {
                        get
                        {
                            string rsaOid = DecodeString("", 24335);

                            if (_rsa == null && _publicKeyAlgorithmOid == rsaOid)
                            {
                                RSAParameters parameters = new RSAParameters();

                                var keyTag = new Asn1Tag(_publicKey);

                                Asn1Tag modulus = keyTag[0];

                                if (modulus == null || modulus.Tag != 0x02)
                                {
                                    return null;
                                }

                                Asn1Tag exponent = keyTag[1];

                                if (exponent.Tag != 0x02)
                                {
                                    return null;
                                }

                                parameters.Modulus = StripLeadingZero(modulus.Value);

                                parameters.Exponent = exponent.Value;

                                int keySize = parameters.Modulus.Length << 3;

                                _rsa = new RSACryptoServiceProvider(keySize);
                                _rsa.ImportParameters(parameters);
                            }
                            return _rsa;
                        }
                        set { _rsa = value; }
                    }

                    internal virtual byte[] SerialNumber
                    {
                        get
                        {
                            return _serialNumber == null ? null : (byte[])_serialNumber.Clone();
                        }
                    }

                    internal virtual byte[] Signature
                    {
                        get
                        {
                            return _signature == null ? null : (byte[])_signature.Clone();
                        }
                    }

                    internal virtual string SubjectName
                    {
                        get
                        {
                            return _subjectName;
                        }
                    }

                    /// <summary>
                    /// Verifies this certificate's PKCS#1 signature over TbsHash with the given
                    /// issuer key; a signature algorithm other than the decoded one returns false
                    /// without verifying.
                    /// </summary>
                    internal bool VerifySignature(RSA rsa)
                    {
                        if (_signatureAlgorithmOid != DecodeString("", 13502))
                        {
                            return false;
                        }

                        var rdf = new RSAPKCS1SignatureDeformatter(rsa);
                        rdf.SetHashAlgorithm(OidToHashName(_signatureAlgorithmOid));
                        return rdf.VerifySignature(TbsHash, Signature);
                    }

                    /// <summary>
                    /// True only when the issuer and subject names are equal and the certificate's
                    /// own key verifies its own signature; any exception counts as not self-signed.
                    /// </summary>
                    internal bool IsSelfSigned
                    {
                        get
                        {
                            if (_issuerName != _subjectName)
                            {
                                return false;
                            }

                            try
                            {
                                if (PublicKeyRsa != null)
                                {
                                    return VerifySignature(PublicKeyRsa);
                                }

                                return false;
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                }

                /// <summary>
                /// Formats an X.501 Name as text, which the verifier then compares as plain strings
                /// against issuer and subject names.
                /// </summary>
                internal sealed class DistinguishedName
                {
                    private DistinguishedName()
                    {
                    }

                    /// <summary>
                    /// Relative names are appended in encoded order, with the decoded separator
                    /// between neighbours but not after the last.
                    /// </summary>
                    internal static string Format(Asn1Tag name)
                    {
                        string separator = DecodeString("", 21387);
                        StringBuilder builder = new StringBuilder();
                        for (int i = 0; i < name.Count; i++)
                        {
                            Asn1Tag relativeName = name[i];
                            AppendRelativeName(builder, relativeName);
                            if (i < name.Count - 1)
                            {
                                builder.Append(separator);
                            }
                        }
                        return builder.ToString();
                    }

                    /// <summary>
                    /// Each attribute is written as a decoded label chosen by its type OID,
                    /// followed by its value; an unknown type is written as its dotted OID between
                    /// two decoded strings. Attributes lacking a value or type are skipped.
                    /// </summary>
                    static void AppendRelativeName(StringBuilder builder, Asn1Tag relativeName)
                    {
                        string separator = DecodeString("", 18350);
                        for (int i = 0; i < relativeName.Count; i++)
                        {
                            Asn1Tag attribute = relativeName[i];
                            Asn1Tag value = attribute[1];
                            if (value != null)
                            {
                                Asn1Tag type = attribute[0];
                                if (type != null)
                                {
                                    if (type.ValueEquals(CountryOid))
                                    {
                                        builder.Append(DecodeString("", 10211));
                                    }
                                    else if (type.ValueEquals(OrganizationOid))
                                    {
                                        builder.Append(DecodeString("", 27363));
                                    }
                                    else if (type.ValueEquals(OrganizationalUnitOid))
                                    {
                                        builder.Append(DecodeString("", 24107));
                                    }
                                    else if (type.ValueEquals(CommonNameOid))
                                    {
                                        builder.Append(DecodeString("", 24408));
                                    }
                                    else if (type.ValueEquals(LocalityOid))
                                    {
                                        builder.Append(DecodeString("", 12153));
                                    }
                                    else if (type.ValueEquals(StateOid))
                                    {
                                        builder.Append(DecodeString("", 27645));
                                    }
                                    else if (type.ValueEquals(StreetOid))
                                    {
                                        builder.Append(DecodeString("", 28340));
                                    }
                                    else if (type.ValueEquals(DomainComponentOid))
                                    {
                                        builder.Append(DecodeString("", 31048));
                                    }
                                    else if (type.ValueEquals(UserIdOid))
                                    {
                                        builder.Append(DecodeString("", 11959));
                                    }
                                    else if (type.ValueEquals(EmailOid))
                                    {
                                        builder.Append(DecodeString("", 29157));
                                    }
                                    else if (type.ValueEquals(DnQualifierOid))
                                    {
                                        builder.Append(DecodeString("", 2909));
                                    }
                                    else if (type.ValueEquals(TitleOid))
                                    {
                                        builder.Append(DecodeString("", 17928));
                                    }
                                    else if (type.ValueEquals(SurnameOid))
                                    {
                                        builder.Append(DecodeString("", 30267));
                                    }
                                    else if (type.ValueEquals(GivenNameOid))
                                    {
                                        builder.Append(DecodeString("", 24980));
                                    }
                                    else if (type.ValueEquals(InitialsOid))
                                    {
                                        builder.Append(DecodeString("", 26780));
                                    }
                                    else if (type.ValueEquals(SerialNumberOid))
                                    {
                                        builder.Append(DecodeString("", 2030));
                                    }
                                    else
                                    {
                                        builder.Append(DecodeString("", 13292));
                                        builder.Append(Oid.FromAsn1(type));
                                        builder.Append(DecodeString("", 26992));
                                    }

                                    string text = null;
                                    // Tag 30 (BMPString) stores two bytes per character,
                                    // big-endian, and the loop keeps only the second, low byte of
                                    // each pair; tag 20 is decoded as UTF-7 and every other string
                                    // type as UTF-8.
                                    if (value.Tag == 30)
                                    {
                                        StringBuilder bmpBuilder = new StringBuilder();
                                        for (int j = 1; j < value.Value.Length; j += 2)
                                        {
                                            bmpBuilder.Append((char)value.Value[j]);
                                        }
                                        text = bmpBuilder.ToString();
                                    }
                                    else if (value.Tag == 20)
                                    {
                                        text = Encoding.UTF7.GetString(value.Value);
                                    }
                                    else
                                    {
                                        text = Encoding.UTF8.GetString(value.Value);
                                    }
                                    builder.Append(text);

                                    if (i < relativeName.Count - 1)
                                    {
                                        builder.Append(separator);
                                    }
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// These are compared with the raw value bytes of an attribute's type tag
                    /// through ValueEquals, so they hold OID contents without the 06 tag and length
                    /// bytes.
                    /// </summary>
                    static byte[] CountryOid = new byte[] { 85, 4, 6 };
                    static byte[] OrganizationOid = new byte[] { 85, 4, 10 };
                    static byte[] OrganizationalUnitOid = new byte[] { 85, 4, 11 };
                    static byte[] CommonNameOid = new byte[] { 85, 4, 3 };
                    static byte[] LocalityOid = new byte[] { 85, 4, 7 };
                    static byte[] StateOid = new byte[] { 85, 4, 8 };
                    static byte[] StreetOid = new byte[] { 85, 4, 9 };
                    static byte[] SerialNumberOid = new byte[] { 85, 4, 5 };
                    static byte[] DomainComponentOid = new byte[] { 9, 146, 38, 137, 147, 242, 44, 100, 1, 25 };
                    static byte[] UserIdOid = new byte[] { 9, 146, 38, 137, 147, 242, 44, 100, 1, 1 };
                    static byte[] EmailOid = new byte[] { 42, 134, 72, 134, 247, 13, 1, 9, 1 };
                    static byte[] DnQualifierOid = new byte[] { 85, 4, 46 };
                    static byte[] TitleOid = new byte[] { 85, 4, 12 };
                    static byte[] SurnameOid = new byte[] { 85, 4, 4 };
                    static byte[] GivenNameOid = new byte[] { 85, 4, 42 };
                    static byte[] InitialsOid = new byte[] { 85, 4, 43 };
                }

                /// <summary>
                /// Builds a chain from a leaf toward a self-signed certificate using the pool given
                /// to Chain. Build reports success only while _status stays NoError, and during a
                /// build only IsIssuedBy and CheckRoot change it.
                /// </summary>
                internal sealed class CertificateChain
                {
                    internal CertificateChain()
                    {
                        _certificates = new List<Certificate>();
                    }

                    /// <summary>
                    /// Presets the chain to check instead of searching the pool; Build then checks
                    /// the given order and its last entry.
                    /// </summary>
                    internal CertificateChain(List<Certificate> chain)
                        : this()
                    {
                        _chain = new List<Certificate>();
                        _chain.AddRange(chain);
                    }

                    internal void Chain(List<Certificate> certificates)
                    {
                        _certificates.AddRange(certificates);
                    }

                    /// <summary>
                    /// Without a preset chain, follows issuers from the given certificate through
                    /// the pool until it reaches a self-signed certificate or finds no issuer,
                    /// appending each non-self-signed certificate and taking the last one as root.
                    /// With a preset chain, checks each link from the certificate through the list
                    /// and classifies the last entry with CheckRoot.
                    /// </summary>
                    internal bool Build(Certificate certificate)
                    {
                        _status = ChainStatus.NoError;
                        if (_chain == null)
                        {
                            _chain = new List<Certificate>();
                            Certificate current = certificate;
                            Certificate last = current;
                            // A self-signed start stops at once with an empty chain and that
                            // certificate as root; for leaf, intermediate and self-signed root,
                            // the chain holds the leaf and the intermediate, and _root is the
                            // intermediate.
                            while (current != null && !current.IsSelfSigned)
                            {
                                last = current;
                                _chain.Add(current);
                                current = FindIssuer(current);
                            }
                            _root = last;
                        }
                        else
                        {
                            int count = _chain.Count;
                            if (count > 0)
                            {
                                if (IsIssuedBy(certificate, _chain[0]))
                                {
                                    int i = 1;
                                    for (; i < count; i++)
                                    {
                                        if (!IsIssuedBy(_chain[i - 1], _chain[i]))
                                        {
                                            break;
                                        }
                                    }

                                    // Only a fully linked preset chain has its last entry
                                    // classified; a self-signed end sets UntrustedRoot and any
                                    // other end PartialChain, so this branch never leaves NoError.
                                    if (i == count)
                                    {
                                        _root = CheckRoot(_chain[count - 1]);
                                    }
                                }
                            }
                            else
                            {
                                _root = CheckRoot(certificate);
                            }
                        }

                        return _status == ChainStatus.NoError;
                    }

                    /// <summary>
                    /// Resets the status and empties both the pool and any preset chain; a null
                    /// chain stays null, which keeps Build on the search path.
                    /// </summary>
                    internal void Unchain()
                    {
                        _status = ChainStatus.NoError;
                        _certificates.Clear();

                        if (_chain != null)
                        {
                            _chain.Clear();
                        }
                    }

                    /// <summary>
                    /// Returns the first pool certificate that issued the given one; a candidate
                    /// with a matching name but a failing signature sets NotSignatureValid, and the
                    /// search continues.
                    /// </summary>
                    Certificate FindIssuer(Certificate certificate)
                    {
                        foreach (Certificate candidate in _certificates)
                        {
                            if (IsIssuedBy(certificate, candidate))
                            {
                                return candidate;
                            }
                        }

                        return null;
                    }

                    Certificate CheckRoot(Certificate root)
                    {
                        if (root == null)
                        {
                            _status = ChainStatus.PartialChain;
                            return null;
                        }

                        if (root.IsSelfSigned)
                        {
                            _status = ChainStatus.UntrustedRoot;
                            return root;
                        }

                        _status = ChainStatus.PartialChain;
                        return null;
                    }

                    /// <summary>
                    /// An issuer match needs the issuer's subject name to equal the certificate's
                    /// issuer name and the issuer key to verify the certificate's signature; only
                    /// the second failure records a status.
                    /// </summary>
                    bool IsIssuedBy(Certificate certificate, Certificate issuer)
                    {
                        if (certificate.IssuerName != issuer.SubjectName)
                        {
                            return false;
                        }

                        if (!certificate.VerifySignature(issuer.PublicKeyRsa))
                        {
                            _status = ChainStatus.NotSignatureValid;
                            return false;
                        }

                        return true;
                    }

                    List<Certificate> _certificates;
                    Certificate _root;
                    List<Certificate> _chain;
                    ChainStatus _status;
                }

                internal sealed class Pkcs7
                {
                    private Pkcs7()
                    {
                    }

                    /// <summary>
                    /// PKCS#7 ContentInfo, SEQUENCE { contentType OID, [0] content }.
                    /// </summary>
                    internal class ContentInfo
                    {
                        private string _contentType;
                        private Asn1Tag _content;

                        internal ContentInfo()
                        {
                            // The parameterless form starts with an empty [0] content tag.
                            _content = new Asn1Tag((byte)0xA0);
                        }

                        internal ContentInfo(string oid)
                            : this()
                        {
                            _contentType = oid;
                        }

                        internal ContentInfo(byte[] data)
                            : this(new Asn1Tag(data))
                        {
                        }

                        /// <summary>
                        /// A shape mismatch returns with the fields unset; this constructor does
                        /// not chain to the parameterless one, so _content stays null unless a [0]
                        /// element is present.
                        /// </summary>
                        internal ContentInfo(Asn1Tag asn1)
                        {
                            if (asn1.Tag != 0x30 || asn1.Count < 1 || asn1.Count > 2)
                                return;

                            if (asn1[0].Tag != 0x06)
                                return;

                            _contentType = Oid.FromAsn1(asn1[0]);
                            if (asn1.Count > 1)
                            {
                                if (asn1[1].Tag != 0xA0)
                                    return;

                                _content = asn1[1];
                            }
                        }

                        internal Asn1Tag Content
                        {
                            get { return _content; }
                            set { _content = value; }
                        }

                        internal string ContentType
                        {
                            get { return _contentType; }
                            set { _contentType = value; }
                        }
                    }

                    /// <summary>
                    /// PKCS#7 SignedData as read from a ContentInfo's [0] content: version, inner
                    /// ContentInfo, certificates, CRLs and the first SignerInfo.
                    /// </summary>
                    internal class SignedData
                    {
                        byte _version;
                        string _hashAlgorithm;
                        ContentInfo _contentInfo;
                        List<Certificate> _certificates;
                        ArrayList _crls;
                        SignerInfo _signerInfo;
                        bool _hasAuthenticatedAttributes;

                        internal SignedData()
                        {
                            // Defaults for building an object rather than parsing one; the parsing
                            // constructors do not call this one.
                            _version = 1;
                            _contentInfo = new ContentInfo();
                            _certificates = new List<Certificate>();
                            _crls = new ArrayList();
                            _signerInfo = new SignerInfo();
                            _hasAuthenticatedAttributes = true;
                        }

                        internal SignedData(byte[] data)
                            : this(new Asn1Tag(data))
                        {
                        }

                        /// <summary>
                        /// asn1 is the [0] wrapper from ContentInfo, and its first child is
                        /// SignedData SEQUENCE { version, digestAlgorithms, contentInfo, [0]
                        /// certificates, [1] crls, signerInfos }. Index 1 is skipped, the optional
                        /// tagged sets advance position only when present, and the element left at
                        /// position is handed to SignerInfo. A failed shape check leaves every
                        /// field null.
                        /// </summary>
                        internal SignedData(Asn1Tag asn1)
                        {
                            if (asn1[0].Tag != 0x30 || asn1[0].Count < 4)
                                return;
                            if (asn1[0][0].Tag != 0x02)
                                return;

                            // Only the first byte of the version INTEGER is read.
                            _version = asn1[0][0].Value[0];
                            _contentInfo = new ContentInfo(asn1[0][2]);

                            int position = 3;
                            _certificates = new List<Certificate>();
                            if (asn1[0][position].Tag == 0xA0)
                            {
                                for (int i = 0; i < asn1[0][position].Count; i++)
                                {
                                    // Each certificate is re-encoded with GetBytes and parsed
                                    // afresh; one that fails to parse is still added, with null
                                    // fields.
                                    _certificates.Add(new Certificate(asn1[0][position][i].GetBytes()));
                                }
                                ++position;
                            }

                            _crls = new ArrayList();
                            if (asn1[0][position].Tag == 0xA1)
                            {
                                for (int i = 0; i < asn1[0][position].Count; i++)
                                {
                                    _crls.Add(asn1[0][position][i].GetBytes());
                                }
                                ++position;
                            }

                            // An empty signerInfos element gives a default SignerInfo, whose empty
                            // attribute list makes Validate return false.
                            if (asn1[0][position].Count > 0)
                            {
                                _signerInfo = new SignerInfo(asn1[0][position]);
                            }
                            else
                            {
                                _signerInfo = new SignerInfo();
                            }

                            // Copies the digest algorithm OID up through the setter, which also
                            // writes it back to the signer.
                            if (_signerInfo.HashAlgorithm != null)
                            {
                                HashAlgorithm = _signerInfo.HashAlgorithm;
                            }

                            // True when at least one signed attribute was read from the signer.
                            _hasAuthenticatedAttributes = _signerInfo.AuthenticatedAttributes.Count > 0;
                        }

                        internal List<Certificate> Certificates
                        {
                            get { return _certificates; }
                        }

                        internal ContentInfo ContentInfo
                        {
                            get { return _contentInfo; }
                        }

                        internal string HashAlgorithm
                        {
                            get { return _hashAlgorithm; }
                            // Also writes the signer's hash algorithm, keeping the two values in
                            // step.
                            set
                            {
                                _hashAlgorithm = value;
                                _signerInfo.HashAlgorithm = value;
                            }
                        }

                        internal SignerInfo SignerInfo
                        {
                            get { return _signerInfo; }
                        }
                    }

                    // SignerInfo ::= SEQUENCE {
                    //     version                   CMSVersion,
                    //     sid                       SignerIdentifier,
                    //     digestAlgorithm           DigestAlgorithmIdentifier,
                    //     signedAttrs               [0] IMPLICIT SET OF Attribute OPTIONAL,
                    //     signatureAlgorithm        SignatureAlgorithmIdentifier,
                    //     signature                 SignatureValue,
                    //     unsignedAttrs             [1] IMPLICIT SET OF Attribute OPTIONAL
                    // }

                    // SignerIdentifier ::= CHOICE {
                    //     issuerAndSerialNumber     IssuerAndSerialNumber,
                    //     subjectKeyIdentifier      [0] SubjectKeyIdentifier }

                    internal class SignerInfo
                    {
                        // version
                        byte _version;
                        // digestAlgorithm
                        string _hashAlgorithm;
                        // signedAttrs
                        ArrayList _authenticatedAttributes;
                        // unsignedAttrs
                        ArrayList _unauthenticatedAttributes;
                        // signature
                        byte[] _signature;
                        // issuerAndSerialNumber: issuer
                        string _issuerName;
                        // issuerAndSerialNumber: serialNumber
                        byte[] _serialNumber;
                        // subjectKeyIdentifier
                        byte[] _subjectKeyIdentifier;

                        internal SignerInfo()
                        {
                            _version = 1;
                            _authenticatedAttributes = new ArrayList();
                            _unauthenticatedAttributes = new ArrayList();
                        }

                        internal SignerInfo(byte[] data) : this(new Asn1Tag(data))
                        {
                        }

                        /// <summary>
                        /// asn1 is the signerInfos SET, and only its first SignerInfo is read.
                        /// </summary>
                        internal SignerInfo(Asn1Tag asn1) : this()
                        {
                            if (asn1[0].Tag != 0x30 || asn1[0].Count < 5)
                                return;
                            if (asn1[0][0].Tag != 0x02)
                                return;

                            _version = asn1[0][0].Value[0];

                            Asn1Tag signerIdentifier = asn1[0][1];
                            // A [0] identifier in a version 3 SignerInfo is a subject key ID; any
                            // other form is read as issuerAndSerialNumber, with the serial kept in
                            // encoded order.
                            if (signerIdentifier.Tag == 0x80 && _version == 3)
                            {
                                _subjectKeyIdentifier = signerIdentifier.Value;
                            }
                            else
                            {
                                _issuerName = DistinguishedName.Format(signerIdentifier[0]);
                                _serialNumber = signerIdentifier[1].Value;
                            }

                            Asn1Tag digestAlgorithm = asn1[0][2];
                            _hashAlgorithm = Oid.FromAsn1(digestAlgorithm[0]);

                            int position = 3;
                            Asn1Tag authenticatedAttributes = asn1[0][position];
                            if (authenticatedAttributes.Tag == 0xA0)
                            {
                                position++;
                                for (int i = 0; i < authenticatedAttributes.Count; i++)
                                {
                                    _authenticatedAttributes.Add(authenticatedAttributes[i]);
                                }
                            }

                            // Steps over the signature algorithm: position ends at 4 without
                            // signed attributes and at 5 with them, and the signature is read from
                            // that index.
                            position++;

                            Asn1Tag signature = asn1[0][position++];
                            if (signature.Tag == 0x04)
                            {
                                _signature = signature.Value;
                            }

                            Asn1Tag unauthenticatedAttributes = asn1[0][position];
                            // The indexer returns null past the end, so a missing [1] set is
                            // skipped.
                            if (unauthenticatedAttributes != null && unauthenticatedAttributes.Tag == 0xA1)
                            {
                                for (int i = 0; i < unauthenticatedAttributes.Count; i++)
                                {
                                    _unauthenticatedAttributes.Add(unauthenticatedAttributes[i]);
                                }
                            }
                        }

                        internal string IssuerName
                        {
                            get
                            {
                                return _issuerName;
                            }
                        }

                        internal byte[] SerialNumber
                        {
                            get
                            {
                                if (_serialNumber == null)
                                    return null;
                                return (byte[])_serialNumber.Clone();
                            }
                        }

                        internal ArrayList AuthenticatedAttributes
                        {
                            get { return _authenticatedAttributes; }
                        }

                        internal string HashAlgorithm
                        {
                            get { return _hashAlgorithm; }
                            set { _hashAlgorithm = value; }
                        }

                        internal byte[] Signature
                        {
                            get { return _signature == null ? null : (byte[])_signature.Clone(); }
                            // Null assignments are ignored, and values are cloned both ways so
                            // callers never share the stored array.
                            set { if (value != null) _signature = (byte[])value.Clone(); }
                        }
                    }
                }

                /// <summary>
                /// One DER element: a tag byte, its content bytes and, for constructed tags, parsed
                /// children. A parsed constructed tag keeps both its raw content and its children,
                /// and GetBytes prefers the children.
                /// </summary>
                internal sealed class Asn1Tag
                {
                    byte _tag;
                    byte[] _value;
                    ArrayList _subTags;

                    internal Asn1Tag()
                        : this((byte)0, null)
                    {
                    }

                    internal Asn1Tag(byte tag)
                        : this(tag, null)
                    {
                    }

                    internal Asn1Tag(byte tag, byte[] data)
                    {
                        _tag = tag;
                        _value = data;
                    }

                    /// <summary>
                    /// Parses the element at the start of data. A length byte above 0x80 is the
                    /// long form, whose low bits count the big-endian length bytes: 30 82 01 0A
                    /// means 266 content bytes starting at index 4. A length byte of 0x80
                    /// (indefinite length) returns with no value, and constructed tags (bit 0x20)
                    /// then parse their children up to the end of the array.
                    /// </summary>
                    internal Asn1Tag(byte[] data)
                    {
                        _tag = data[0];
                        int lengthBytes = 0;
                        int length = data[1];
                        if (length > 0x80)
                        {
                            lengthBytes = length - 0x80;
                            length = 0;
                            for (int i = 0; i < lengthBytes; i++)
                            {
                                length *= 0x100;
                                length += data[i + 2];
                            }
                        }
                        else if (length == 0x80)
                        {
                            return;
                        }

                        // In the short form the length byte is the content length itself, with
                        // content starting at index 2.
                        _value = new byte[length];
                        Buffer.BlockCopy(data, 2 + lengthBytes, _value, 0, length);

                        if ((_tag & 0x20) == 0x20)
                        {
                            int position = 2 + lengthBytes;
                            ParseSubTags(data, ref position, data.Length);
                        }
                    }

                    internal int Count
                    {
                        get
                        {
                            if (_subTags == null)
                            {
                                return 0;
                            }
                            return _subTags.Count;
                        }
                    }

                    internal byte Tag
                    {
                        get
                        {
                            return _tag;
                        }
                    }

                    internal int Length
                    {
                        get
                        {
                            if (_value != null)
                            {
                                return _value.Length;
                            }
                            return 0;
                        }
                    }

                    /// <summary>
                    /// When no content is stored, GetBytes rebuilds and caches it from the children
                    /// before the clone is returned.
                    /// </summary>
                    internal byte[] Value
                    {
                        get
                        {
                            if (_value == null)
                            {
                                GetBytes();
                            }
                            return (byte[])_value.Clone();
                        }
                        set
                        {
                            if (value != null)
                            {
                                _value = (byte[])value.Clone();
                            }
                        }
                    }

                    static bool AreEqual(byte[] first, byte[] second)
                    {
                        bool equal = first.Length == second.Length;
                        if (equal)
                        {
                            for (int i = 0; i < first.Length; i++)
                            {
                                if (first[i] != second[i])
                                {
                                    return false;
                                }
                            }
                        }
                        return equal;
                    }

                    /// <summary>
                    /// Compares the stored content directly, without rebuilding it from the
                    /// children.
                    /// </summary>
                    internal bool ValueEquals(byte[] other)
                    {
                        return AreEqual(_value, other);
                    }

                    internal Asn1Tag Add(Asn1Tag subTag)
                    {
                        if (subTag != null)
                        {
                            if (_subTags == null)
                            {
                                _subTags = new ArrayList();
                            }
                            _subTags.Add(subTag);
                        }

                        return subTag;
                    }

                    /// <summary>
                    /// Encodes the element in DER. Children are encoded recursively and
                    /// concatenated; without children the stored content is used. An element with
                    /// neither encodes as its tag and a zero length, and content built from
                    /// children is cached in _value.
                    /// </summary>
                    internal byte[] GetBytes()
                    {
                        byte[] value = null;
                        if (Count > 0)
                        {
                            int length = 0;
                            ArrayList encodedSubTags = new ArrayList();

                            foreach (Asn1Tag subTag in _subTags)
                            {
                                byte[] encoded = subTag.GetBytes();
                                encodedSubTags.Add(encoded);
                                length += encoded.Length;
                            }

                            value = new byte[length];
                            int pos = 0;
                            for (int i = 0; i < _subTags.Count; i++)
                            {
                                byte[] encodedSubTag = (byte[])encodedSubTags[i];
                                Buffer.BlockCopy(encodedSubTag, 0, value, pos, encodedSubTag.Length);
                                pos += encodedSubTag.Length;
                            }
                        }
                        else if (_value != null)
                        {
                            value = _value;
                        }

                        byte[] ret;
                        int lengthOctet = 0;
                        if (value != null)
                        {
                            int tagLength = value.Length;
                            // Lengths up to 127 use one length byte; 200 bytes give 81 C8, and 300
                            // bytes give 82 01 2C, before the content.
                            if (tagLength > 0x7F)
                            {
                                if (tagLength <= 0xFF)
                                {
                                    ret = new byte[3 + tagLength];
                                    Buffer.BlockCopy(value, 0, ret, 3, tagLength);
                                    lengthOctet = 0x81;
                                    ret[2] = (byte)tagLength;
                                }
                                else if (tagLength <= 0xFFFF)
                                {
                                    ret = new byte[4 + tagLength];
                                    Buffer.BlockCopy(value, 0, ret, 4, tagLength);
                                    lengthOctet = 0x82;
                                    ret[2] = (byte)(tagLength >> 8);
                                    ret[3] = (byte)(tagLength);
                                }
                                else if (tagLength <= 0xFFFFFF)
                                {
                                    ret = new byte[5 + tagLength];
                                    Buffer.BlockCopy(value, 0, ret, 5, tagLength);
                                    lengthOctet = 0x83;
                                    ret[2] = (byte)(tagLength >> 16);
                                    ret[3] = (byte)(tagLength >> 8);
                                    ret[4] = (byte)(tagLength);
                                }
                                else
                                {
                                    ret = new byte[6 + tagLength];
                                    Buffer.BlockCopy(value, 0, ret, 6, tagLength);
                                    lengthOctet = 0x84;
                                    ret[2] = (byte)(tagLength >> 24);
                                    ret[3] = (byte)(tagLength >> 16);
                                    ret[4] = (byte)(tagLength >> 8);
                                    ret[5] = (byte)(tagLength);
                                }
                            }
                            else
                            {
                                ret = new byte[2 + tagLength];
                                Buffer.BlockCopy(value, 0, ret, 2, tagLength);
                                lengthOctet = tagLength;
                            }

                            // Caching happens only when nothing was stored, so parsed content is
                            // never overwritten by the re-encoding.
                            if (_value == null)
                            {
                                _value = value;
                            }
                        }
                        else
                        {
                            ret = new byte[2];
                        }
                        ret[0] = _tag;
                        ret[1] = (byte)lengthOctet;
                        return ret;
                    }

                    /// <summary>
                    /// Reads consecutive elements until fewer than two bytes remain before end;
                    /// constructed children are parsed recursively within their own content range,
                    /// and position then skips past that content.
                    /// </summary>
                    void ParseSubTags(byte[] data, ref int position, int end)
                    {
                        while (position < end - 1)
                        {
                            byte tag;
                            int length;
                            byte[] value;
                            ReadTag(data, ref position, out tag, out length, out value);

                            // A zero tag byte, as in a 00 00 end-of-contents marker, adds no
                            // child.
                            if (tag != 0)
                            {
                                Asn1Tag subTag = Add(new Asn1Tag(tag, value));
                                if ((tag & 0x20) == 0x20)
                                {
                                    int subPosition = position;
                                    subTag.ParseSubTags(data, ref subPosition, subPosition + length);
                                }
                                position = position + length;
                            }
                        }
                    }

                    /// <summary>
                    /// Reads the tag and the length (long form as in the constructor) and copies
                    /// the content, leaving position at the content start so the caller advances by
                    /// length.
                    /// </summary>
                    static void ReadTag(byte[] data, ref int position, out byte tag,
                        out int length, out byte[] value)
                    {
                        tag = data[position++];
                        length = data[position++];

                        if ((length & 0x80) == 0x80)
                        {
                            int lengthBytes = length & 0x7F;
                            length = 0;
                            for (int i = 0; i < lengthBytes; i++)
                            {
                                length = length * 0x100 + data[position++];
                            }
                        }
                        value = new byte[length];
                        Buffer.BlockCopy(data, position, value, 0, length);
                    }

                    /// <summary>
                    /// Out-of-range and negative indexes give null instead of an exception, which
                    /// lets callers probe optional elements.
                    /// </summary>
                    internal Asn1Tag this[int index]
                    {
                        get
                        {
                            try
                            {
                                if (_subTags == null || index >= _subTags.Count)
                                {
                                    return null;
                                }
                                return (Asn1Tag)_subTags[index];
                            }
                            catch
                            {
                                return null;
                            }
                        }
                    }

                    /// <summary>
                    /// Like the indexer, but also returns null when the element's tag is not the
                    /// expected one.
                    /// </summary>
                    internal Asn1Tag GetSubTag(int index, byte tag)
                    {
                        try
                        {
                            if (_subTags == null || index >= _subTags.Count)
                            {
                                return null;
                            }
                            Asn1Tag subTag = (Asn1Tag)_subTags[index];
                            if (subTag.Tag == tag)
                            {
                                return subTag;
                            }
                            return null;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }

                internal static class Oid
                {
                    /// <summary>
                    /// CryptoConfig.EncodeOID returns the complete DER OID element, tag and length
                    /// included, which the byte-array constructor parses.
                    /// </summary>
                    internal static Asn1Tag FromOid(string oid)
                    {
                        if (oid == null)
                            return null;
                        return new Asn1Tag(CryptoConfig.EncodeOID(oid));
                    }

                    /// <summary>
                    /// Turns DER OID content into dotted text. The first byte carries the first two
                    /// arcs as 40 × first + second, so 42 gives 1.2, and values of 120 and up are
                    /// folded so the first arc is 2: 120 gives 2.40. Later arcs are base-128 with
                    /// bit 0x80 marking continuation, so 0x81 0x01 gives 129.
                    /// </summary>
                    internal static string FromAsn1(Asn1Tag tag)
                    {
                        if (tag == null)
                            return null;
                        byte[] value = tag.Value;

                        StringBuilder builder = new StringBuilder();
                        byte first = (byte)(value[0] / 0x28);
                        byte second = (byte)(value[0] % 0x28);

                        if (first > 2)
                        {
                            second += (byte)((first - 2) * 0x28);
                            first = 2;
                        }
                        builder.Append(first.ToString(CultureInfo.InvariantCulture));
                        string separator = "\u002E";
                        builder.Append(separator);
                        builder.Append(second.ToString(CultureInfo.InvariantCulture));
                        ulong component = 0;
                        first = 1;
                        // The byte variable first is reused as the index over the remaining
                        // content bytes.
                        for (; first < value.Length; first++)
                        {
                            component = (component << 7) | (byte)(value[first] & 0x7f);
                            if ((value[first] & 0x80) != 0x80)
                            {
                                builder.Append(separator);
                                builder.Append(component.ToString(CultureInfo.InvariantCulture));
                                component = 0;
                            }
                        }
                        return builder.ToString();
                    }
                }

                /// <summary>
                /// Flag values for chain outcomes; Build and its helpers assign them one at a time,
                /// not combined.
                /// </summary>
                [Flags]
                internal enum ChainStatus : int
                {
                    InvalidBasicConstraints = 1024,
                    NoError = 0,
                    NotSignatureValid = 8,
                    NotTimeNested = 2,
                    NotTimeValid = 1,
                    PartialChain = 65536,
                    UntrustedRoot = 32,
                }
            }

            /// <summary>
            /// Holds three ints for the failure path; Run looks up a Thread method and an
            /// Environment method that each take one int, by decoded names, and calls them with
            /// SecondArgument and then ThirdArgument.
            /// </summary>
            internal sealed class FailureAction
            {
                public int FirstArgument;
                public int SecondArgument;
                public int ThirdArgument;

                public void Run()
                {
                    MethodInfo threadMethod = typeof(Thread).GetMethod(
                        DecodeString("AVpbYhSgr0ccATPIhRyc", 1827),
                        new Type[] { typeof(int) });
                    // The Environment call follows only after this Thread call returns.
                    threadMethod.Invoke(Thread.CurrentThread, new object[] { SecondArgument });

                    MethodInfo environmentMethod = typeof(Environment).GetMethod(
                        DecodeString("3liDwIt1Wc0HzAdqMsHW", 27691),
                        new Type[] { typeof(int) });
                    environmentMethod.Invoke(Thread.CurrentThread, new object[] { ThirdArgument });
                }
            }

            /// <summary>
            /// Wraps the report method found by reflection so ReportAction can reach it.
            /// </summary>
            internal sealed class ReportMethodHolder
            {
                public MethodInfo Method;
            }

            /// <summary>
            /// Run first calls the decoded Thread method with FailureAction.FirstArgument, then
            /// creates an instance of TypeName from the assembly that defines Environment, with
            /// Message as its only constructor argument, and passes it with false to the report
            /// method.
            /// </summary>
            internal sealed class ReportAction
            {
                public ReportMethodHolder MethodHolder;
                public FailureAction FailureAction;
                public string Message;
                public string TypeName;

                public void Run()
                {
                    MethodInfo threadMethod = typeof(Thread).GetMethod(
                        DecodeString("AVpbYhSgr0ccATPIhRyc", 11795),
                        new Type[] { typeof(int) });
                    threadMethod.Invoke(Thread.CurrentThread, new object[] { FailureAction.FirstArgument });

                    // The false argument makes the type-name lookup case-sensitive, and
                    // CreateInstance returns null when that assembly has no such type.
                    object exception = typeof(Environment).Assembly.CreateInstance(TypeName,
                        false,
                        BindingFlags.Default, null,
                        new object[] { Message }, null,
                        null);
                    MethodHolder.Method.Invoke(null, new object[] { exception, false });
                }
            }
        }

        #region events

        /// <summary>
        /// Raised through the protected Raise methods, so derived windows decide when scene, jaw
        /// and project changes are announced.
        /// </summary>
        public event SceneChangedEventHandler CurrentSceneChanged;
        public event JawChangedEventHandler CurrentJawChanged;
        public event ProjectClosedEventHandler ProjectClosed;
        public event ProjectOrSceneLoadedEventHandler ProjectOrSceneLoaded;

        protected void RaiseCurrentSceneChanged(EventArgs e)
        {
            if (CurrentSceneChanged != null)
                CurrentSceneChanged(this, e);
        }

        /// <summary>
        /// Passes the file name and load type along with the sender.
        /// </summary>
        protected void RaiseProjectOrSceneLoaded(string fileName, ProjectOrSceneLoadType loadType)
        {
            if (ProjectOrSceneLoaded != null)
                ProjectOrSceneLoaded(this, fileName, loadType);
        }

        protected void RaiseProjectClosed(EventArgs e)
        {
            if (ProjectClosed != null)
                ProjectClosed(this, e);
        }

        protected void RaiseCurrentJawChanged(EventArgs e)
        {
            if (CurrentJawChanged != null)
                CurrentJawChanged(this, e);
        }

        /// <summary>
        /// This event is raised by the individual controls
        /// </summary>
        public event EventHandler OnUpdateToolbarEnableStatus;

        /// <summary>
        /// Public, unlike the other raisers, so hosted controls can ask the window to refresh
        /// toolbar enable states.
        /// </summary>
        public void RaiseOnUpdateToolbarEnableStatusEvent(EventArgs args)
        {
            if (OnUpdateToolbarEnableStatus != null)
                OnUpdateToolbarEnableStatus(this, args);
        }

        #endregion

        #region ...

        /// <summary>
        /// Closes the wizard window. Override for custom cleanup work.
        /// </summary>
        protected virtual void CloseWizard()
        {
            // Closes only a window of exactly the ControlHostWizard type, because the inheritance
            // search flag is false.
            CloseToolWindow(typeof(ControlHostWizard), false);
        }

        public abstract T FindControlHost<T>(DependencyObject hostedObject) where T : DependencyObject;

        #endregion

        /// <summary>
        /// Number of live AltKeyForShowingCADPartsDisabledLock objects; the Alt-key feature is
        /// enabled only at zero.
        /// </summary>
        private volatile int _AltKeyForShowingCADPartsLockCount;
        /// <summary>
        /// Number of live DisableButtonStateUpdateLockHolder objects, raised by each holder's
        /// constructor and lowered by its Dispose.
        /// </summary>
        protected internal InterlockedInteger _DisableButtonStateUpdateLockHolderCount = (InterlockedInteger)0;

        /// <summary>
        /// Delegates to InternalExecuteOpenToolWindow, which derived windows implement.
        /// </summary>
        public DentalToolWindow OpenToolWindow(DentalToolWindowParameters parameters)
        {
            return InternalExecuteOpenToolWindow(parameters);
        }

        /// <summary>
        /// Wraps a bare control in default tool-window parameters.
        /// </summary>
        public DentalToolWindow OpenToolWindow(UserControl control)
        {
            return OpenToolWindow(new DentalToolWindowParameters(control));
        }

        /// <summary>
        /// Exposes the abstract method's result as a UserControl; the DistanceToAntagonists return
        /// type converts to it implicitly.
        /// </summary>
        public virtual UserControl ShowDistanceToAntagonistsControlFromInterface(object sender, EventArgs e)
        {
            return ShowDistanceToAntagonistsControl(sender, e);
        }

        /// <summary>
        /// The default does nothing and returns null; windows that offer smile design override it.
        /// </summary>
        public virtual DentalToolWindow ShowSmileDesign(bool closeWizard)
        {
            return null;
        }

        /// <summary>
        /// True only when the application setting is on and no disabling lock is alive.
        /// </summary>
        public bool AltKeyForShowingCADPartsEnabled
        {
            get
            {
                if (DentalData.Config.ApplicationSettings.MainWindowAltKeyForShowingCADPartsEnabled)
                {
                    if (_AltKeyForShowingCADPartsLockCount == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Empty hook, called each time an AltKeyForShowingCADPartsDisabledLock is created.
        /// </summary>
        public virtual void AltKeyForShowingCADPartsReset()
        {
        }

        /// <summary>
        /// Dispose the returned holder to end the suppression; holders nest, and button states are
        /// refreshed once, when the last holder is disposed.
        /// </summary>
        public IDisposable DisableButtonStateUpdateProcessing()
        {
            return new DisableButtonStateUpdateLockHolder(this);
        }

        /// <summary>
        /// Reads the counter through its int conversion; true while any holder is alive.
        /// </summary>
        public bool DisableButtonStateUpdateProcessingActive
        {
            get
            {
                return (int)_DisableButtonStateUpdateLockHolderCount > 0;
            }
        }

        /// <summary>
        /// Counting token for button-state suppression, made disposable so it fits a using block.
        /// </summary>
        public sealed class DisableButtonStateUpdateLockHolder : IDisposable
        {
            DentalCADWindow _dtw;

            internal DisableButtonStateUpdateLockHolder(DentalCADWindow dtw)
            {
                if (dtw != null)
                {
                    _dtw = dtw;
                    // Increments through the int conversion of InterlockedInteger; a null window
                    // leaves the holder inert.
                    _dtw._DisableButtonStateUpdateLockHolderCount = (InterlockedInteger)((int)_dtw._DisableButtonStateUpdateLockHolderCount + 1);
                }
            }

            public void Dispose()
            {
                // Taking and clearing the reference first makes a second Dispose do nothing.
                var dtw = _dtw;
                _dtw = null;
                if (dtw != null)
                {
                    int toReturn;
                    // toReturn captures the count before the decrement, so a value of 1 means this
                    // holder was the last one and a deferred button-state update is requested.
                    dtw._DisableButtonStateUpdateLockHolderCount = (InterlockedInteger)((toReturn = (int)dtw._DisableButtonStateUpdateLockHolderCount) - 1);
                    if (toReturn == 1)
                    {
                        dtw.UpdateButtonStates(true);
                    }
                }
            }
        }

        public class AltKeyForShowingCADPartsDisabledLock : IDisposable
        {
            /// <summary>
            /// Weak, so a forgotten lock does not keep the window alive; if the window has been
            /// collected, Dispose skips the decrement.
            /// </summary>
            WeakReference wRef;

            public AltKeyForShowingCADPartsDisabledLock(DentalCADWindow w)
            {
                if (w != null)
                {
                    wRef = new WeakReference(w);
                    w._AltKeyForShowingCADPartsLockCount++;
                    // The reset hook runs after the increment, so a derived window resetting its
                    // Alt-key state already sees the feature disabled.
                    w.AltKeyForShowingCADPartsReset();
                }
            }

            public void Dispose()
            {
                WeakReference wRef = this.wRef;
                this.wRef = null;
                if (wRef != null)
                {
                    DentalCADWindow w = wRef.Target as DentalCADWindow;
                    if (w != null)
                    {
                        w._AltKeyForShowingCADPartsLockCount--;
                    }
                }
            }
        }

        /// <summary>
        /// The default reports no expanded expert-mode toolbar; derived windows override it when
        /// they have one.
        /// </summary>
        public virtual bool HasExpandedExpertModeToolbar()
        {
            return false;
        }

        #region Global Hotkeys

        /// <summary>
        /// All subscribers receive the same handled flag by reference, so a later handler can
        /// overwrite an earlier one's value; the method returns true only when the flag ends up
        /// set.
        /// </summary>
        protected bool InvokeHandleHotkeyThatArrivedInMainWindowEvent(object sender, Key key)
        {
            if (HandleHotkeyThatArrivedInMainWindowEvent != null)
            {
                bool handled = false;
                HandleHotkeyThatArrivedInMainWindowEvent(sender, key, ref handled);
                if (handled)
                {
                    return true;
                }
            }

            return false;
        }

        public event DentalConfig.HandleHotkeyEventHandler HandleHotkeyThatArrivedInMainWindowEvent;

        #endregion

        #region ScanButton ColorScan

        /// <summary>
        /// Carries whether color scanning is enabled and a light-influence value to
        /// OnColorScanButtonChanged subscribers.
        /// </summary>
        public struct ColorScanButtonEventArgs
        {
            public bool enabled;
            public double lightInfluence;
        }

        public delegate void OnColorScanButtonChangedEventHandler(object sender, ColorScanButtonEventArgs e);

        public event OnColorScanButtonChangedEventHandler OnColorScanButtonChanged;

        protected void RaiseOnColorScanButtonChanged(ColorScanButtonEventArgs e)
        {
            // Copying the delegate to a local first means an unsubscription between the null check
            // and the call cannot make the call fail.
            OnColorScanButtonChangedEventHandler handler = OnColorScanButtonChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Abstract methods from IDentalCADWindow

        /// <summary>
        /// The concrete members above call CloseToolWindow, InternalExecuteOpenToolWindow,
        /// ShowDistanceToAntagonistsControl and UpdateButtonStates from this group; the derived
        /// window implements all of these members.
        /// </summary>
        public abstract void ShowSettingsBox(object sender, EventArgs args);

        public abstract DicomViewControl ShowDicomViewer(object sender, EventArgs args);

        public abstract bool CloseDicomViewer();

        public abstract void ShowDensityReferenceDefinitionControl(object sender);

        public abstract DicomDataLocationDialog OpenDataLocationDialog(string usedDicomSeriesUIDToCheck, IEnumerable<string> usedDicomSeriesImageUIDsToCheck, string titleForDataLocationDialogInCaseSeriesWasNotFound = "");
        public abstract void GroupSelectorForceUpdateNow();

        public abstract string LoadedSceneOrProjectFile
        {
            get;
        }

        public abstract ProjectOrSceneLoadType LoadedSceneOrProjectFileType
        {
            get;
        }

        public abstract Scene CurrentScene
        {
            get;
        }

        public abstract FrameworkElement SceneContainer
        {
            get;
        }

        public abstract FrameworkElement VerticalButtonContainer
        {
            get;
        }

        public abstract Panel SceneContainerPanel
        {
            get;
        }

        public abstract Jaw CurrentJaw
        {
            get;
        }

        public abstract ProcessorContextMenuManager ContextMenuManager
        {
            get;
        }

        public abstract Grid ExtraGridLeft { get; }

        public abstract Grid ExtraGridRight { get; }

        public abstract Grid ExtraGridTop { get; }

        public abstract Grid ExtraGridBottom { get; }

        public abstract bool NestingActiveInMainWindow { get; set; }


        public abstract NestingGUI NestingGUICurrentInMainWindow { get; }

        public abstract bool LoadProject();

        public abstract bool LoadProject(string FileNameOrNull, bool allowToLoadSceneFilesInsteadOfDentalProject = true);
        public abstract Task<bool> LoadProjectAsync(string FileNameOrNull, bool allowToLoadSceneFilesInsteadOfDentalProject = true, bool useAwait = true);
        public abstract bool LoadJaw();

        public abstract string LoadScene(string FileNameOrNullForUserSelection);
        public abstract Task<string> LoadSceneAsync(string FileNameOrNullForUserSelection);

        /// <summary>
        /// filenameOrNullToSelect = null - opens a dialog, a complete path opens this directly
        /// </summary>
        public abstract KeyValuePair<SaveSceneResult, string> SaveScene(string filenameOrNullToSelect, SaveSceneFlags flags = SaveSceneFlags.None);
        public abstract Task<KeyValuePair<SaveSceneResult, string>> SaveSceneAsync(string filenameOrNullToSelect, SaveSceneFlags flags = SaveSceneFlags.None, bool useAwait = true);

        /// <param name="useThisPostfixForFileName">Typically something like "ForProcessorName" ... but can be something different as well</param>
        public abstract KeyValuePair<SaveSceneResult, string> SaveSceneToProjectDir(bool askUserIfHeWantsToSave = false, bool askUserToContinueWithoutSavingIfProblemsOccur = true, string useThisPostfixForFileName = null, SaveSceneFlags flags = SaveSceneFlags.None);
        public abstract Task<KeyValuePair<SaveSceneResult, string>> SaveSceneToProjectDirAsync(bool askUserIfHeWantsToSave = false, bool askUserToContinueWithoutSavingIfProblemsOccur = true, string useThisPostfixForFileName = null, SaveSceneFlags flags = SaveSceneFlags.None, bool useAwait = true);

        public abstract void About();

        public abstract bool CloseProject(bool askForConfirmation);
        public abstract bool CloseSoftware(bool askForConfirmation);

        public abstract Task ShowWizard();

        public abstract bool ShowScanWizard();
        public abstract bool IsScanWizardOpen { get; }

        public abstract bool IsSmileDesignOpen { get; }

        public abstract bool? DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow { get; }
        public abstract bool IsMainWindowClosingGoingOn { get; }
        public abstract Task<bool> AbortWizard(bool? accept_current_changes, bool runSyncronously);

        public abstract bool IsWizardOpen { get; }
        public abstract void ClearRestartWizardProcessorType(Type restrictToThisProcessorTypeOrNullForAll);

        public abstract bool CloseToolWindow(Type t, bool traceForTypeInWholeInheritanceDeep = false);

        public abstract bool? CloseProcessorWindow(Type typeOfProcessor, bool acceptChanges);

        public abstract void CloseProcessorWindow(Type typeOfProcessor);

        public abstract string ComputeSN();

        public abstract string AdjustHTTPSDownloadMoreWebSiteURL(string URL, string DescriptionKeyword, string LibraryManagerFilterString = null);

        public abstract bool IsProcessorOpen(Type processorType);
        public abstract Window IsToolWindowOpen(Type type, bool searchAlsoInOwnedChildWindows = true, int maxVisualTreeDepth = int.MaxValue, bool debuggingOutputSearchingTree = false);

        protected abstract DentalToolWindow InternalExecuteOpenToolWindow(DentalToolWindowParameters parameters);

        public abstract DistanceToAntagonists ShowDistanceToAntagonistsControl(object sender, EventArgs e);

        public abstract ArticulatorRepeatManually ShowArticulatorRepeatManually(object sender, EventArgs e);

        public abstract void ShowGroupSelector();

        public abstract bool HideGroupSelector();

        public abstract bool CloseGroupSelector();

        public abstract void ShowJawMovementPathControl(object sender, EventArgs e);

        /// <summary>
        /// Opens the scan data additional image viewer control
        /// </summary>
        /// <param name="toothNumber">If null, than all lower layers (all 32) are shown. 
        /// Otherwise a tooth number to indicate the scan tooth number for the lower confidence Z values
        /// Hint: In case a jaw as only 2d scan loaded is present, this is also displayed with lower confidence!
        /// Hint 2: In case a jaw has 3d scan, but no 2d data, all upper parts are black and the lower confidence part
        /// of the 3d data is shown
        /// </param>
        public abstract bool ShowScanDataAdditionalImageViewer(int? toothNumber);
        public abstract void CloseScanDataAdditionalImageViewerIfRequired();
        public abstract void ShowScanDataAdditionalImageViewerIfRequired();

        public abstract ReconstructionTypeCollection ForbiddenReconstructionTypes
        {
            get;
        }
        
        public abstract void ChangeImplantPlanningPresetButtonsContentAndBehaviour(List<ImplantPlanningVisualizationPreset> ipvpList);

        public abstract bool AreDefaultViewButtonsEnabled { get; set; }
        public abstract bool AreCustomViewButtonsEnabled { get; set; }
        public abstract void UpdateWindowTitle(bool? includeProjectName, string additionalInfoOrNull);
        /// <summary>
        /// Called with true by DisableButtonStateUpdateLockHolder when the last holder is disposed.
        /// </summary>
        public abstract void UpdateButtonStates(bool defered);

        public abstract Task<ProcessorControlLaunchEventArgs> LaunchProcessor(object sender, ProcessorArgs pargs);
        
        public abstract void UpdateTouchScreenOneFingerRotationModeButton(bool trueToUseOneFingerModeFalseOtherwise);
        public abstract bool InExtremeCompactMode { get; set; }
        public abstract List<AutoImporter> AutoImporterTriggerChecks(object sender, bool allowRaiseEventsNow = true);
        public abstract List<FrameworkElement> AsyncAwaitHelperInMainWindowDisableTheseControlsWhileRunning { get; }

        public abstract void MinimizeDicomViewer();

        public abstract void UpdateRulerHeightOffset();

        #endregion

    }

}
