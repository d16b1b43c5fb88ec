/*
 * Checks whether an assembly file carries a strong-name RSA signature that matches one of two
 * built-in public keys. MergeHelp2 picks the key and calls VerifyAssemblySignature. That method
 * loads the file into memory, gets a SHA-1 hash of the PE image and the stored signature from
 * ComputeSha1Hash, and checks the signature with RSA PKCS#1. When the check fails or throws,
 * MergeHelp2 queues HandleVerificationFailure on the thread pool; that method works through
 * reflection and uses method names that DecodeString produces. The file also has small helpers for
 * Pyut nodes: reading a tagged child and converting object identifiers between dotted text and
 * encoded form.
 */
using DentalHelperLib;

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DentalProcessorControls
{
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
        private static partial class MergePartsHelper1
        {
            private static partial class Tihhnwfwa
            {
                internal sealed partial class Pyut
                {
                    /// <summary>
                    /// Returns the child at index only if its Gpxqzpt tag equals tag; otherwise
                    /// returns null, and callers cannot tell a missing child from a wrong tag.
                    /// </summary>
                    internal Pyut GetChild(
                        int index,
                        byte tag)
                    {
                        // Any exception, such as a failed cast of the stored child to Pyut, is
                        // swallowed and becomes a null result.
                        try
                        {
                            // A node with no child list, or an index past the end, yields null
                            // rather than throwing.
                            if (qtaSNP14 is null
                                || index >= qtaSNP14.Count)
                                return null;

                            Pyut result = (Pyut)qtaSNP14[index];
                            return result.Gpxqzpt == tag
                                ? result
                                : null;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }

                /// <summary>
                /// Converts between dotted object-identifier text and Pyut nodes holding the
                /// encoded identifier.
                /// </summary>
                internal static class OidConverter
                {
                    internal static Pyut FromOid(string oid)
                    {
                        if (oid == null)
                            return null;

                        // The Pyut is built from whatever CryptoConfig.EncodeOID returns for the
                        // text; null text gives null instead of an exception.
                        return new Pyut(CryptoConfig.EncodeOID(oid));
                    }

                    internal static string ToOidString(Pyut node)
                    {
                        if (node == null)
                            return null;

                        // The first byte packs the first two arcs as 40 * first + second, and the
                        // later bytes are base-128 arcs; an empty array throws on encoded[0].
                        byte[] encoded = node.Egtfe3;
                        var builder = new StringBuilder();
                        // For 0x2A (42) this gives 42 / 40 = 1 and 42 % 40 = 2, so the text starts
                        // with "1.2".
                        byte firstArc = (byte)(encoded[0] / 40);
                        byte secondArc = (byte)(encoded[0] % 40);
                        // The first arc can only be 0, 1 or 2, so any excess stays in the second
                        // arc: byte 136 gives 3 and 16, which becomes 2 and 56 (2 * 40 + 56 =
                        // 136).
                        if (firstArc > 2)
                        {
                            secondArc += (byte)((firstArc - 2) * 40);
                            firstArc = 2;
                        }
                        builder.Append(firstArc.ToString(CultureInfo.InvariantCulture));
                        // The text returned by NCRxiIA is placed between every pair of arcs,
                        // including the first two.
                        string separator = MergePartsHelper1.NCRxiIA("", 16148);
                        builder.Append(separator);
                        builder.Append(secondArc.ToString(CultureInfo.InvariantCulture));

                        ulong value = 0;
                        for (byte index = 1; index < encoded.Length; index++)
                        {
                            // Each byte adds its low seven bits to the running arc value. For 0x86
                            // 0x48 this gives (6 << 7) | 0x48 = 840.
                            value = value << 7 | (byte)(encoded[index] & 127);
                            // A byte with its high bit clear ends the arc, so the value is written
                            // out and reset. Trailing bytes that all have the high bit set are
                            // never written.
                            if ((encoded[index] & 128) != 128)
                            {
                                builder.Append(separator);
                                builder.Append(value.ToString(CultureInfo.InvariantCulture));
                                value = 0;
                            }
                        }
                        return builder.ToString();
                    }
                }

                /// <summary>
                /// Values are single bits, so they can be combined with bitwise OR and tested with
                /// HasFlag.
                /// </summary>
                [Flags]
                internal enum NodeFlags
                {
                    None = 0,
                    Flag1 = 1,
                    Flag2 = 2,
                    Flag8 = 8,
                    Flag1024 = 1024,
                    Flag65536 = 65536,
                    Flag32 = 32
                }
            }
        }

        private static partial class MergePartsHelper2
        {
            /// <summary>
            /// DecodeString accepts a decoded text only if it begins with this marker and ends with
            /// EncodedSuffix, and it strips both markers from the result.
            /// </summary>
            private const string EncodedPrefix = "BhaCl491";
            private const string EncodedSuffix = "cHCTeX7694";

            static int ReadBytes(
                Stream stream,
                byte[] buffer,
                int offset,
                int length)
            {
                // With throwOnEndOfStream set to false, a short stream returns fewer bytes than
                // asked for instead of throwing, so every caller compares the result with the
                // requested length.
                return stream.ReadAtLeast(new Span<byte>(buffer, offset, length), length, false);
            }

            /// <summary>
            /// Maps a relative virtual address to a file offset using the 40-byte PE section
            /// headers. By the PE layout, offset 8 is VirtualSize, 12 is VirtualAddress and 20 is
            /// PointerToRawData. The section whose virtual range holds the address gives
            /// PointerToRawData + address - VirtualAddress.
            /// </summary>
            static uint RvaToFileOffset(
                uint RVAStartOfFile,
                int SectionsCount,
                byte[] Sections)
            {
                for (int i = 0; i < SectionsCount; i++)
                {
                    uint sectionRVA = BitConverter.ToUInt32(Sections, i * 40 + 20);
                    uint sectionPointerToRawData = BitConverter.ToUInt32(Sections, i * 40 + 12);
                    int sectionSizeOfRawData = (int)BitConverter.ToUInt32(Sections, i * 40 + 8);
                    // Example: a section at virtual 0x2000, size 0x1000, with raw data at 0x400
                    // maps address 0x2010 to file offset 0x410. The long cast keeps the upper
                    // bound from wrapping.
                    if (sectionPointerToRawData <= RVAStartOfFile && RVAStartOfFile < ((long)sectionPointerToRawData + sectionSizeOfRawData))
                    {
                        return sectionRVA + RVAStartOfFile - sectionPointerToRawData;
                    }
                }
                // not found in sections
                return 0;
            }

            static byte[] ResizeAndRead(
                Stream binaryData,
                byte[] dataBytes,
                int newLength)
            {
                // Grows the buffer to newLength and fills only the new tail from the current
                // stream position, so earlier bytes are kept. Going from 64 to 128 reads 64 bytes
                // into indexes 64 to 127.
                int oldLength = dataBytes.Length;
                Array.Resize(ref dataBytes, newLength);
                // A shorter or equal length only truncates and reads nothing.
                if (newLength <= oldLength)
                {
                    return dataBytes;
                }
                int dataAvailable = newLength - oldLength;
                // If the stream ends before the tail is full, the result is null and callers treat
                // that as not a PE file.
                if (ReadBytes(binaryData, dataBytes, oldLength, dataAvailable) != dataAvailable)
                {
                    return null;
                }
                return dataBytes;
            }

            /// <summary>
            /// Hashes the PE image with SHA-1 in strong-name style and returns the stored signature
            /// through the out parameter. The hash covers the DOS part, the PE headers with the
            /// checksum and certificate-table entry zeroed, the section table, and every section's
            /// raw data except the signature blob. Null means the input is not a usable PE file;
            /// the out value stays null when no signature is found.
            /// </summary>
            static byte[] ComputeSha1Hash(
                Stream binaryData,
                out byte[] strongNameSignature)
            {
                strongNameSignature = null;
                int offsetToOffsetToPESignature = 64;
                byte[] dataBytes = new byte[offsetToOffsetToPESignature];
                int offsetToPESignature = 0;
                int PEReadBytes =
                    ReadBytes(
                        binaryData,
                        dataBytes,
                        0,
                        offsetToOffsetToPESignature);

                // A file starting with MZ has a 64-byte DOS header whose dword at offset 60 points
                // to the PE signature.
                if (PEReadBytes == offsetToOffsetToPESignature &&
                    dataBytes[0] == 'M' &&
                    dataBytes[1] == 'Z'
                    )
                {
                    offsetToPESignature = BitConverter.ToInt32(dataBytes, 60);
                    // The PE signature cannot start inside the 64-byte DOS header already read.
                    if (offsetToPESignature < offsetToOffsetToPESignature)
                        return null; // not enough data!

                    // Reads the rest of the DOS stub, so dataBytes holds everything before the PE
                    // signature and the stream sits at the signature.
                    dataBytes = ResizeAndRead(
                        binaryData,
                        dataBytes,
                        offsetToPESignature);

                    if (dataBytes == null)
                        return null; // file too short, not a PE file
                }
                else if (PEReadBytes >= 4 && dataBytes[0] == 'P' && dataBytes[1] == 'E' && dataBytes[2] == 0 && dataBytes[3] == 0)
                {
                    // No MZ stub, the file starts with the PE signature.
                    binaryData.Position = 0;
                    // There is no DOS part to hash in this case, so the hashed prefix is empty and
                    // reading restarts at byte 0.
                    dataBytes = new byte[0];
                }
                else
                {
                    return null;
                }

                // Size of the PE signature
                int minPESigOffset = 4;

                // 0x04	WORD	Machine architecture
                int mi = minPESigOffset; // 4
                // 0x06 WORD Number of sections
                int sectionsOffset = 2;
                // 0x08	20 BYTES	Unknown / varying bytes
                int unknownBytes = 20;
                // 0x18 start of the optional header
                int optHeaderSizeOff = mi + unknownBytes;// 24;

                // Read up to the optional header magic
                int peBufferLength = optHeaderSizeOff + sectionsOffset; // 26

                // These 26 bytes are the 4-byte signature, the 20-byte COFF header, and the 2-byte
                // optional-header magic.
                byte[] peBuffer = new byte[peBufferLength];
                if (ReadBytes(
                    binaryData,
                    peBuffer,
                    0,
                    peBufferLength) != peBufferLength)
                    return null;

                // Ensure that it is a PE-File.
                if ((peBuffer[0] != 'P')
                    || (peBuffer[1] != 'E')
                    || (peBuffer[2] != 0)
                    || (peBuffer[3] != 0))
                {
                    return null;
                }
                // COFF header offset 16 (buffer index 20) holds the size of the optional header.
                int headerLength = BitConverter.ToUInt16(peBuffer, mi + 16);

                if (headerLength < sectionsOffset)
                    return null; // no room for the optional header magic

                // The section table starts right after the optional header: 24 + headerLength
                // bytes after the PE signature.
                int sectionOffset = optHeaderSizeOff + headerLength;

                // the section header starts here.
                if (sectionOffset < optHeaderSizeOff)
                    return null; // Optional Header size overflow

                // Extends peBuffer to hold the whole optional header, so it can be hashed and
                // edited in place.
                peBuffer = ResizeAndRead(
                    binaryData,
                    peBuffer,
                    sectionOffset);

                if (peBuffer == null)
                    return null; // file too short

                // 0x10B is PE32, 0x20B is PE32+ and 0x107 is a ROM image; any other magic is
                // rejected.
                uint optHeaderMagic = BitConverter.ToUInt16(peBuffer, optHeaderSizeOff);
                int headerExtraOffset = 0;
                bool isRomImage = false;
                if (optHeaderMagic == 0x20B)
                {
                    // PE32+: the data directories lie 16 bytes further
                    headerExtraOffset = 16;
                }
                else if (optHeaderMagic == 0x107)
                {
                    // ROM images keep their header bytes unchanged, and no directory count is read
                    // for them.
                    isRomImage = true;
                }
                else if (optHeaderMagic != 0x10B)
                {
                    return null;
                }

                uint directoryCount = 0;

                const int checksumOffset = 64;
                if (!isRomImage)
                {
                    if (headerLength >= (optHeaderSizeOff + 92 + headerExtraOffset + 4))
                    {
                        // The directory count sits at optional-header offset 92 (108 for PE32+);
                        // it stays 0 when the header is too short.
                        directoryCount = BitConverter.ToUInt32(peBuffer, optHeaderSizeOff + 92 + headerExtraOffset);
                    }

                    // Zero out the checksum
                    for (int i = checksumOffset; i < headerLength && i < (checksumOffset + 4); i++)
                    {
                        // The optional-header checksum sits at offset 64. It is zeroed in the
                        // hashed copy so the hash does not depend on it; the loop bounds keep
                        // writes inside a short header.
                        peBuffer[optHeaderSizeOff + i] = 0x00;
                    }

                    // Zero out the certificate table entry
                    for (int i = 128 + headerExtraOffset; i < headerLength && i < (128 + 8 + headerExtraOffset); i++)
                    {
                        // Data directory 4, the certificate table, starts at 96 + 4 * 8 = 128
                        // (plus 16 for PE32+); both of its dwords are zeroed in the hashed copy.
                        peBuffer[optHeaderSizeOff + i] = 0x00;
                    }
                }
                // Each section header is 40 bytes long.
                const int sectionSize = 40;
                // Per the PE section header layout, SizeOfRawData is at offset 16 and
                // PointerToRawData at offset 20.
                int sectionRawSizeOff = 16;
                int sectionRawAdrOff = 20;
                // The section count comes from COFF header offset 2 (buffer index 6).
                int sectionScnCntAdr = BitConverter.ToUInt16(peBuffer, mi + 2);
                byte[] sections = new byte[sectionScnCntAdr * sectionSize];
                // The stream sits right after the optional header, so this reads the section table
                // directly.
                if (ReadBytes(
                    binaryData,
                    sections,
                    0,
                    sections.Length) != sections.Length)
                    return null;

                uint FileHeaderCertificateTableRVA = 0;
                uint fieHeaderCertificateTableSize = 0;
                // Locate the strong name signature through the CLR header
                if (0x0f/* 15 COUNT OF DIRECTORY ENTRIES */ < directoryCount
                    && headerLength >= (216 + headerExtraOffset))
                {
                    // Data directory 14, the CLR header, is at 96 + 14 * 8 = 208. At least 16
                    // directories and a header of 216 bytes are needed to read its address and
                    // size.
                    uint fileHeaderMetaData = RvaToFileOffset(
                        BitConverter.ToUInt32(peBuffer, optHeaderSizeOff + 208 + headerExtraOffset),
                        sectionScnCntAdr,
                        sections);

                    int fileHeader_MetaData_size =
                        BitConverter.ToInt32(peBuffer, optHeaderSizeOff + 208 + 4 + headerExtraOffset);

                    byte[] fileHeaderMetaDataBuffer = new byte[fileHeader_MetaData_size];
                    binaryData.Position = fileHeaderMetaData;
                    if (ReadBytes(
                        binaryData,
                        fileHeaderMetaDataBuffer,
                        0,
                        fileHeader_MetaData_size) != fileHeader_MetaData_size)
                        return null;

                    // In the CLR header, offset 32 holds the strong-name signature address and
                    // offset 36 its size. The address is mapped to a file offset so it can be
                    // compared with the raw section positions below.
                    FileHeaderCertificateTableRVA = RvaToFileOffset(
                        BitConverter.ToUInt32(fileHeaderMetaDataBuffer, 32),
                        sectionScnCntAdr,
                        sections);
                    fieHeaderCertificateTableSize = BitConverter.ToUInt32(fileHeaderMetaDataBuffer, 36);
                }

                byte[] CryptMagic = null;
                using (var sha1 = SHA1.Create())
                {
                    // Writing to a CryptoStream over Stream.Null feeds the hash with the bytes
                    // while producing no output.
                    using (var cryptoStream = new CryptoStream(Stream.Null, sha1, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(dataBytes, 0, dataBytes.Length);
                        cryptoStream.Write(peBuffer, 0, peBuffer.Length);
                        cryptoStream.Write(sections, 0, sections.Length);
                        // Sections are hashed in section-table order, each from its own raw file
                        // position.
                        for (int i = 0; i < sectionScnCntAdr; i++)
                        {
                            uint sectionRawAdr = BitConverter.ToUInt32(sections, i * sectionSize + sectionRawAdrOff);
                            int rawDataSize = BitConverter.ToInt32(sections, i * sectionSize + sectionRawSizeOff);
                            // Raw section buffer
                            byte[] sectionRawData = new byte[rawDataSize];
                            binaryData.Position = sectionRawAdr;
                            if (ReadBytes(
                                binaryData,
                                sectionRawData,
                                0,
                                rawDataSize) != rawDataSize)
                                return null;

                            // The signature itself is left out of the hash.
                            if (sectionRawAdr <= FileHeaderCertificateTableRVA &&
                                FileHeaderCertificateTableRVA < (uint)((int)sectionRawAdr + rawDataSize))
                            {
                                // Example: raw data at 0x400, 0x200 bytes long, signature at 0x500
                                // and 128 bytes long. Bytes 0 to 255 are hashed, the next 128 are
                                // skipped, and the last 128 are hashed.
                                int signatureOffset = (int)(FileHeaderCertificateTableRVA - sectionRawAdr);
                                if (signatureOffset > 0) cryptoStream.Write(sectionRawData, 0, signatureOffset);

                                CryptMagic = new byte[(int)fieHeaderCertificateTableSize];
                                Buffer.BlockCopy(
                                    sectionRawData,
                                    signatureOffset,
                                    CryptMagic,
                                    0,
                                    (int)fieHeaderCertificateTableSize);

                                // The stored signature is little-endian; it is reversed here
                                // because the RSA check expects big-endian bytes.
                                Array.Reverse(CryptMagic); // LittleEndian to BigEndian transformation
                                int startOfHash = (int)(signatureOffset + fieHeaderCertificateTableSize);
                                int endOfHash = rawDataSize - startOfHash;
                                if (endOfHash > 0) cryptoStream.Write(sectionRawData, startOfHash, endOfHash);
                            }
                            else
                            {
                                cryptoStream.Write(sectionRawData, 0, rawDataSize);
                            }
                        }
                    }

                    // These steps come after the CryptoStream is disposed, because that finalizes
                    // the hash; reading sha1.Hash earlier would not give the full digest.
                    strongNameSignature = CryptMagic;
                    return sha1.Hash;
                }
            }

            /// <summary>
            /// Returns true only when the file at assemblyLocation verifies against the key chosen
            /// by x64. Every other outcome, including a missing file or an exception, returns false
            /// and also queues HandleVerificationFailure.
            /// </summary>
            internal static bool MergeHelp2(
                string assemblyLocation,
                bool x64)
            {
                bool overallResult = false;
                try
                {
                    // Returning here still runs the finally block, so a blank path or a missing
                    // file also queues the failure handler.
                    if (string.IsNullOrWhiteSpace(assemblyLocation) || !File.Exists(assemblyLocation))
                        return false;

                    byte[] keyBlob;
                    if (x64)
                    {
                        keyBlob = Convert.FromBase64String("PUBLIC_KEY_BLOB_PLACEHOLDER_1");
                    }
                    else
                    {
                        keyBlob = Convert.FromBase64String("PUBLIC_KEY_BLOB_PLACEHOLDER_2");
                    }

                    overallResult = VerifyAssemblySignature(assemblyLocation, keyBlob);
                    if (overallResult)
                        return true;
                }
                catch { }
                finally
                {
                    // overallResult is still false after any exception, so the handler is queued
                    // on that path too; the caller gets its result without waiting for it.
                    if (!overallResult)
                    {
                        try
                        {
                            ThreadPool.QueueUserWorkItem(
                                    new WaitCallback(
                                        delegate (object state)
                                        {
                                            HandleVerificationFailure(assemblyLocation);
                                        }));
                        }
                        catch { }
                    }
                }
                return overallResult;
            }

            /// <summary>
            /// Runs on a thread-pool thread. In each loaded assembly named Dentalbase that has a
            /// Dentalbase.Config.ProLog type, it sets the static IsEnabled member to true and may
            /// queue a call to ProLog.PropertyChanged. It then queues a last work item with two
            /// reflective calls. Every step swallows its own exceptions.
            /// </summary>
            private static void HandleVerificationFailure(string assemblyLocation)
            {
                try
                {
                    var location = assemblyLocation;
                    int threadArgument = 84398;
                    int finalThreadArgument = 100023;
                    int environmentArgument = -6284;
                    var domain = AppDomain.CurrentDomain;
                    var assemblies = domain.GetAssemblies();
                    // Each assembly is handled inside its own try block, so a failure on one does
                    // not stop the others.
                    foreach (var asm in assemblies)
                    {
                        try
                        {
                            if (asm.GetName().Name != "Dentalbase")
                                continue;

                            var logType = asm.GetType("Dentalbase.Config.ProLog");
                            if (logType == null)
                                continue;

                            try
                            {
                                // A static public property named IsEnabled is tried first; a
                                // static field with that name is used only when no such property
                                // exists.
                                var property = logType.GetProperty(
                                    "IsEnabled",
                                    BindingFlags.Static |
                                    BindingFlags.Public);
                                if (property is not null)
                                {
                                    property.SetValue(
                                        null,
                                        true);
                                }
                                else
                                {
                                    var field = logType.GetField(
                                        "IsEnabled",
                                        BindingFlags.Static |
                                        BindingFlags.Public);
                                    if (field is not null)
                                    {
                                        field.SetValue(
                                            null,
                                            true);
                                    }
                                }
                            }
                            catch { }
                            try
                            {
                                // Only a public static overload taking (Exception, bool) is
                                // matched.
                                var method = logType.GetMethod(
                                    "PropertyChanged",
                                    BindingFlags.Static |
                                    BindingFlags.Public,
                                    null,
                                    new[] { typeof(Exception), typeof(bool) },
                                    null);
                                if (method is not null)
                                {
                                    // The text passed on starts with a string from DecodeString,
                                    // followed by the assembly path.
                                    var param = DecodeString("", 9060);
                                    param += location;
                                    var exceptionTypeName = "Dentalbase.Config.ProLogException";
                                    ThreadPool.QueueUserWorkItem(
                                        (object state) =>
                                        {
                                            // Finds a Thread method that takes an int, by a name
                                            // from DecodeString, and calls it with threadArgument
                                            // before the exception is built.
                                            typeof(Thread).GetMethod(DecodeString("", 21616), new[] { typeof(int) })
                                                .Invoke(Thread.CurrentThread, new object[] { threadArgument });
                                            // CreateInstance is called on the assembly that
                                            // defines Environment, with the type name and param as
                                            // the single constructor argument; its result is
                                            // passed as the first argument to PropertyChanged.
                                            object exception = typeof(Environment).Assembly.CreateInstance(
                                                exceptionTypeName,
                                                false,
                                                BindingFlags.Default,
                                                null,
                                                new object[] { param },
                                                null,
                                                null);
                                            method.Invoke(
                                                null,
                                                new object[] { exception, false });
                                        });
                                }
                            }
                            catch { }
                        }
                        catch { }
                    }

                    ThreadPool.QueueUserWorkItem(
                        (object state) =>
                        {
                            // This work item is queued whether or not a Dentalbase assembly was
                            // found. Both method names come from DecodeString, and each method is
                            // looked up by a single int parameter.
                            typeof(Thread).GetMethod(DecodeString("", 23293), new[] { typeof(int) })
                                .Invoke(Thread.CurrentThread, new object[] { finalThreadArgument });
                            typeof(Environment).GetMethod(DecodeString("", 14556), new[] { typeof(int) })
                                .Invoke(Thread.CurrentThread, new object[] { environmentArgument });
                        });
                }
                catch { }
            }

            /// <summary>
            /// Returns true only if the RSA signature stored in the file verifies against its SHA-1
            /// hash using keyBlob, and a changed hash fails. Any other outcome or exception gives
            /// false.
            /// </summary>
            static bool VerifyAssemblySignature(
                string assemblyLocation,
                byte[] keyBlob)
            {
                bool isMatch = false;
                try
                {
                    // 160 bytes is a 12-byte strong-name header, a 20-byte key blob header, and a
                    // 128-byte modulus, which is a 1024-bit key.
                    if (keyBlob == null || keyBlob.Length != 160)
                        return false;

                    try
                    {
                        // read all file's bytes into memory stream:
                        MemoryStream ms;
                        // FileShare.ReadWrite lets the file be opened even while other handles can
                        // write to it; the bytes are copied into memory so that hashing seeks only
                        // within that copy.
                        using (var fs =
                            new FileStream(
                                assemblyLocation,
                                FileMode.Open,
                                FileAccess.Read,
                                FileShare.ReadWrite))
                        {
                            byte[] fileBuffer = new byte[new FileInfo(assemblyLocation).Length];
                            ReadBytes(fs, fileBuffer, 0, fileBuffer.Length);
                            ms = new MemoryStream(fileBuffer);
                        }
                        using (ms)
                        {
                            byte[] signatureInAssembly = null;
                            byte[] fileHash = ComputeSha1Hash(ms, out signatureInAssembly);
                            // SHA-1 digests are 20 bytes, and any signature shorter than 100 bytes
                            // is rejected before RSA is used.
                            if ((fileHash == null) || (fileHash.Length != 20) || ((signatureInAssembly == null) || (signatureInAssembly.Length < 100)))
                                return false;

                            // Verify the signature against the hash of the file contents.
                            try
                            {
                                RSA publicKey = RSA.Create();

                                byte[] keyBytes = keyBlob;
                                // The key blob header starts after the 12-byte strong-name header.
                                int keyHeaderOffset = 12; // Skip the strong name public key header.
                                if (keyBytes is null)
                                {
                                    return false;
                                }
                                if (keyHeaderOffset >= keyBytes.Length)
                                {
                                    return false;
                                }
                                try
                                {
                                    // PUBLICKEYBLOB header, version 2, followed by the RSA1 magic.
                                    if (!(keyBytes[keyHeaderOffset] == 0x06 && keyBytes[keyHeaderOffset + 1] == 0x02 && keyBytes[keyHeaderOffset + 2] == 0 && keyBytes[keyHeaderOffset + 3] == 0 && BitConverter.ToUInt32(keyBytes, keyHeaderOffset + 8) == 0x31415352U))
                                        return false;

                                    // The bit length is at blob offset 12; the public exponent is
                                    // the little-endian dword at offset 16.
                                    int keysize = BitConverter.ToInt32(keyBytes, keyHeaderOffset + 12);

                                    // Three exponent bytes are taken in reverse order to make a
                                    // big-endian value, so stored bytes 01 00 01 become 65537.
                                    RSAParameters rsaParams = new()
                                    {
                                        Exponent = new byte[]
                                    {
                                    keyBytes[keyHeaderOffset + 18],
                                    keyBytes[keyHeaderOffset + 17],
                                    keyBytes[keyHeaderOffset + 16]
                                    }
                                    };

                                    // skip the PUBLICKEYSTRUC, RSAPUBKEY
                                    int keyOffset = keyHeaderOffset + 20;
                                    // The modulus is bitlen / 8 bytes long (1024 / 8 = 128) and
                                    // starts at blob offset 20. It is reversed from little-endian
                                    // to big-endian before import.
                                    int keyLength = keysize >> 3;
                                    rsaParams.Modulus = new byte[keyLength];
                                    Buffer.BlockCopy(keyBytes, keyOffset, rsaParams.Modulus, 0, keyLength);
                                    Array.Reverse(rsaParams.Modulus);

                                    publicKey.ImportParameters(rsaParams);
                                }
                                catch
                                {
                                    return false;
                                }
                                RSAPKCS1SignatureDeformatter f = new(publicKey);
                                f.SetHashAlgorithm("SHA1");

                                // Both checks call the public instance VerifySignature(byte[],
                                // byte[]) through reflection, with the hash first and the
                                // signature second.
                                isMatch = (bool)typeof(RSAPKCS1SignatureDeformatter).GetMethod(
                                    "VerifySignature", BindingFlags.Public | BindingFlags.Instance, null,
                                    new[] { typeof(byte[]), typeof(byte[]) }, null).Invoke(f, new object[] { fileHash, signatureInAssembly });

                                // a modified hash must not verify
                                fileHash[0] = unchecked((byte)~fileHash[0]);
                                // Flipping every bit of the first hash byte must make verification
                                // fail. Without this step, a check that accepts any input would
                                // also pass.
                                isMatch &= !(bool)typeof(RSAPKCS1SignatureDeformatter).GetMethod(
                                    "VerifySignature", BindingFlags.Public | BindingFlags.Instance, null,
                                    new[] { typeof(byte[]), typeof(byte[]) }, null).Invoke(f, new object[] { fileHash, signatureInAssembly });
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                    catch { }
                    // An exception while reading the file lands in the catch above and leaves
                    // isMatch false.
                    return isMatch;
                }
                catch
                {
                }
                return false;
            }

            /// <summary>
            /// Turns base64 text into UTF-16 characters and shifts each down by key modulo 65536.
            /// Null is returned unless the result is wrapped in EncodedPrefix and EncodedSuffix;
            /// the markers are stripped.
            /// </summary>
            private static string DecodeString(
                string encoded,
                int key)
            {
                int shift = -key;
                byte[] bytes = Convert.FromBase64String(encoded);
                char[] chars = new char[bytes.Length / 2];
                for (int i = 0; i < chars.Length; i++)
                {
                    // Each pair of bytes forms one little-endian character; a trailing odd byte is
                    // ignored.
                    chars[i] = (char)(bytes[i * 2] | (ushort)(bytes[i * 2 + 1] << 8));
                }

                char[] decoded = new char[chars.Length];
                int seed = 616764475;
                for (int i = 0; i < chars.Length; i++)
                {
                    // Adding 65536 before taking the remainder keeps the value non-negative. For a
                    // character value 100 and key 9060: (100 - 9060 + 65536) % 65536 = 56576.
                    decoded[i] = Convert.ToChar((Convert.ToInt32(chars[i]) + shift + 65536) % 65536 ^ (ushort)(65536 & seed));
                    seed = seed * 1103515245 + 12345 & int.MaxValue;
                }

                string text = new string(decoded);
                if (!text.StartsWith(EncodedPrefix) || !text.EndsWith(EncodedSuffix))
                    return null;

                // Strips both markers, so a text of exactly the two markers yields an empty
                // string.
                return text.Substring(EncodedPrefix.Length, text.Length - EncodedPrefix.Length - EncodedSuffix.Length);
            }
        }
    }
}
