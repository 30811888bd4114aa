/*
 * Checks files against Windows signature trust and a fixed list of certificate thumbprints.
 * GetTrustStatus first asks native WinVerifyTrust whether the file's signature is valid, and only
 * then compares the signer certificate's thumbprint with GetValidThumprints. GetChainInfo builds
 * the full chain of a signer whose subject contains a fixed marker, listing each element's
 * thumbprint and subject and flagging any not in the list. The nested structs and enums mirror
 * native layouts and are copied into unmanaged memory, which UnmanagedPointer and the Dispose
 * methods release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace LeNoteSetting.Views
{
    public sealed class FileValidator
    {
        /// <summary>
        /// Sequential layout with Unicode strings makes this match the native file-information
        /// structure WinVerifyTrust reads, so field order and types must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WINTRUST_FILE_INFO : IDisposable
        {
            private uint cbStruct;
            [MarshalAs(UnmanagedType.LPTStr)]
            private string pcwszFilePath;
            private IntPtr hFile;
            private IntPtr pgKnownSubject;
            public WINTRUST_FILE_INFO(string fileName, Guid subject)
            {
                // Native code reads cbStruct to learn the structure's size, so it must equal the
                // marshalled size of this struct.
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                pcwszFilePath = fileName;
                // A non-empty subject GUID is copied into newly allocated unmanaged memory that
                // Dispose releases; Guid.Empty leaves the pointer zero. hFile stays zero, so the
                // file is identified by path only.
                if (subject != Guid.Empty)
                {
                    pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                    Marshal.StructureToPtr(subject, pgKnownSubject, true);
                }
                else
                    pgKnownSubject = IntPtr.Zero;
                hFile = IntPtr.Zero;
            }

            #region IDisposable Members
            public void Dispose()
            {
                Dispose(true);
            }
            private void Dispose(bool disposing)
            {
                // Frees only what the constructor allocated; when Guid.Empty was passed there is
                // nothing to release.
                if (pgKnownSubject != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                    Marshal.FreeHGlobal(pgKnownSubject);
                }
            }
            #endregion
        }
        /// <summary>
        /// These enum values are passed to native code as raw numbers, so none of the enums below
        /// may be renumbered or reordered.
        /// </summary>
        private enum UnionChoice
        {
            File = 1,
            Catalog,
            Blob,
            Signer,
            Cert
        }
        private enum UiChoice
        {
            All = 1,
            NoUI,
            NoBad,
            NoGood
        }
        private enum RevocationCheckFlags
        {
            None = 0x00000000,
            WholeChain = 0x00000001
        }
        private enum StateAction
        {
            Ignore = 0x00000000,
            Verify = 0x00000001,
            Close = 0x00000002,
            AutoCache = 0x00000003,
            AutoCacheFlush = 0x00000004
        }
        /// <summary>
        /// Bit flags that can be combined; only RevocationCheckNone is used below.
        /// </summary>
        private enum TrustProviderFlags
        {
            UseIE4Trust = 0x00000001,
            NoIE4Chain = 0x00000002,
            NoPolicyUsage = 0x00000004,
            RevocationCheckNone = 0x00000010,
            RevocationCheckEndCert = 0x00000020,
            RevocationCheckChain = 0x00000040,
            RecovationCheckChainExcludeRoot = 0x00000080,
            Safer = 0x00000100,
            HashOnly = 0x00000200,
            UseDefaultOSVerCheck = 0x00000400,
            LifetimeSigning = 0x00000800

        }
        private enum UIContext
        {
            Execute = 0,
            Install = 1
        }
        /// <summary>
        /// Same layout rule as the file-information struct: the native call reads these fields by
        /// position, so their order and sizes must stay as written.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WINTRUST_DATA : IDisposable
        {
            private uint cbStruct;
            private IntPtr pPolicyCallbackData;
            private IntPtr pSIPCallbackData;
            private UiChoice dwUIChoice;
            private RevocationCheckFlags fdwRevocationChecks;
            private UnionChoice dwUnionChoice;
            private IntPtr pInfoStruct;
            private StateAction dwStateAction;
            private IntPtr hWVTStateData;
            private IntPtr pwszURLReference;
            private TrustProviderFlags dwProvFlags;
            private UIContext dwUIContext;

            public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));

                // allocate memory for WINTRUST_FILE_INFO
                pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                // copy WINTRUST_FILE_INFO to unmanaged memory, and
                // assign ptr.
                Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
                // Tells the native side that pInfoStruct holds file information rather than a
                // catalog, blob, signer or certificate.
                dwUnionChoice = UnionChoice.File;
                // Initialize the other fields of the WINTRUST_DATA
                // structure.
                pPolicyCallbackData = IntPtr.Zero;
                pSIPCallbackData = IntPtr.Zero;
                // Verification runs with no user interface and skips revocation through both
                // fdwRevocationChecks and dwProvFlags. StateAction.Ignore keeps no state between
                // calls, so no closing call is needed afterwards.
                dwUIChoice = UiChoice.NoUI;
                fdwRevocationChecks = RevocationCheckFlags.None;
                dwStateAction = StateAction.Ignore;
                hWVTStateData = IntPtr.Zero;
                pwszURLReference = IntPtr.Zero;
                dwProvFlags = TrustProviderFlags.RevocationCheckNone;
                dwUIContext = UIContext.Execute;
            }

            #region IDisposable Members
            public void Dispose()
            {
                Dispose(true);
            }
            private void Dispose(bool disposing)
            {
                // Releases the unmanaged copy of the file information that the constructor
                // allocated.
                if (dwUnionChoice == UnionChoice.File)
                {
                    WINTRUST_FILE_INFO info = new WINTRUST_FILE_INFO();
                    Marshal.PtrToStructure(pInfoStruct, info);
                    info.Dispose();
                    Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
                }
                Marshal.FreeHGlobal(pInfoStruct);
            }
            #endregion
        }
        internal enum AllocMethod
        {
            HGlobal,
            CoTaskMem
        };
        /// <summary>
        /// Owns one block of unmanaged memory and frees it with the call that matches how it was
        /// allocated; the finalizer frees it if Dispose is never called.
        /// </summary>
        internal sealed class UnmanagedPointer : IDisposable
        {
            private IntPtr m_ptr;
            private AllocMethod m_meth;
            internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
            {
                m_meth = method;
                m_ptr = ptr;
            }
            ~UnmanagedPointer()
            {
                Dispose(false);
            }
            private void Dispose(bool disposing)
            {
                // Zeroing m_ptr after freeing makes a second Dispose, or the finalizer after
                // Dispose, do nothing.
                if (m_ptr != IntPtr.Zero)
                {
                    if (m_meth == AllocMethod.HGlobal)
                    {
                        Marshal.FreeHGlobal(m_ptr);
                    }
                    else if (m_meth == AllocMethod.CoTaskMem)
                    {
                        Marshal.FreeCoTaskMem(m_ptr);
                    }
                    m_ptr = IntPtr.Zero;
                }
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// Lets the wrapper be passed wherever an IntPtr is expected; the memory stays owned by
            /// the wrapper and is invalid once it is disposed.
            /// </summary>
            public static implicit operator IntPtr(UnmanagedPointer ptr)
            {
                return ptr.m_ptr;
            }
        }
        /// <summary>
        /// Returns zero when the file's signature verifies; any other value is a failure code.
        /// </summary>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(
        IntPtr hWnd,
        IntPtr pgActionID,
        IntPtr pWinTrustData);
        /// <summary>
        /// Results from GetTrustStatus; only FileTrusted means both the signature check and the
        /// thumbprint check passed.
        /// </summary>
        public enum TrustStatus
        {
            FileTrusted,
            NotEvritraCertificate,
            FileNotFound,
            InValidFilenamePassed,
            CertificateContentsInvalid,
            FileNotSigned,
            WinVerifyTrustFailed,
            UntrustedFile
        }
        /// <summary>
        /// Returns the file name followed by one tab-separated line per chain element, thumbprint
        /// then subject, starting from the signer certificate. With displayCorrectChainsAlso false
        /// the result is null unless some element's thumbprint is missing from the list, so null
        /// means nothing to report. With true, a missing, unsigned or non-matching file returns an
        /// empty builder.
        /// </summary>
        public static StringBuilder GetChainInfo(string fileName, bool displayCorrectChainsAlso)
        {
            StringBuilder chains = new StringBuilder();
            var validThumbprints = GetValidThumprints();
            bool bUntrustedCertificateFound = false;
            try
            {
                if (!string.IsNullOrEmpty(fileName) &&
                File.Exists(fileName))
                {
                    X509Certificate signer = X509Certificate.CreateFromSignedFile(fileName);
                    // Only a signer whose subject contains this marker, compared ignoring case,
                    // produces a report; any other signed file adds no lines.
                    if (signer != null &&
                        signer.Subject.IndexOf("EVRITRA", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        chains.AppendLine(fileName);
                        X509Chain chain = new X509Chain();
                        X509Certificate2 thisCert = new X509Certificate2(signer);
                        // Revocation lists are not checked, so a revoked certificate is still
                        // listed. Build's return value is ignored, and whatever elements it found
                        // are reported.
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        chain.Build(thisCert);
                        foreach (X509ChainElement element in chain.ChainElements)
                        {
                            if (element != null &&
                                element.Certificate != null && !string.IsNullOrEmpty(element.Certificate.Thumbprint))
                            {
                                chains.Append("\t");
                                chains.Append(element.Certificate.Thumbprint);
                                chains.Append("\t");
                                chains.AppendLine(element.Certificate.Subject);
                                if (validThumbprints.FirstOrDefault(thumbprint => thumbprint.Trim('\u200E').Equals(element.Certificate.Thumbprint, StringComparison.InvariantCultureIgnoreCase)) == null)
                                {
                                    bUntrustedCertificateFound = true;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            // This runs after the catch, so an exception part-way through still returns the lines
            // appended so far when displayCorrectChainsAlso is true.
            if (!displayCorrectChainsAlso && !bUntrustedCertificateFound)
            {
                chains = null;
            }
            return chains;
        }
        /// <summary>
        /// A null or empty name gives InValidFilenamePassed, a missing file gives FileNotFound, a
        /// failed signature check gives WinVerifyTrustFailed, and a valid signature goes on to the
        /// thumbprint check. An exception leaves whatever value was held at that moment, which is
        /// UntrustedFile if nothing had been assigned.
        /// </summary>
        public static TrustStatus GetTrustStatus(string fileName)
        {
            TrustStatus trustStatus = TrustStatus.UntrustedFile;
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (File.Exists(fileName))
                    {
                        trustStatus = WinVerifyTrust(fileName);
                        // The thumbprint check runs only after WinVerifyTrust succeeds, so a file
                        // whose signature fails never reaches it.
                        if (trustStatus == TrustStatus.FileTrusted)
                            trustStatus = EvritraCertificateStatus(fileName);
                    }
                    else
                        trustStatus = TrustStatus.FileNotFound;
                }
                else
                    trustStatus = TrustStatus.InValidFilenamePassed;
            }
            catch { }
            return trustStatus;
        }
        /// <summary>
        /// Copies the action GUID and the WINTRUST_DATA into unmanaged blocks owned by the using
        /// statements, which free them when the method returns, even if the native call throws.
        /// </summary>
        private static TrustStatus WinVerifyTrust(string fileName)
        {
            TrustStatus trustStatus = TrustStatus.WinVerifyTrustFailed;
            Guid guidAction = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint iRet = 0; // result 

            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                WINTRUST_DATA data = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = (IntPtr)guidPtr;
                IntPtr pData = (IntPtr)wvtDataPtr;
                Marshal.StructureToPtr(guidAction, pGuid, true);
                Marshal.StructureToPtr(data, pData, true);
                iRet = WinVerifyTrust(IntPtr.Zero, pGuid, pData);
                // Only a return of zero counts as trusted; every other code maps to
                // WinVerifyTrustFailed.
                if (iRet == 0)
                    trustStatus = TrustStatus.FileTrusted;
            }
            return trustStatus;
        }
        private static List<string> GetValidThumprints()
        {
            return new List<string>() {
                     "\u200E007790f6561dad89b0bcd85585762495e358f8a5",
                     "\u200E01E88C4B67D0A17C8199DAAAFBB6E4D1C9AE078F",
                     "\u200E037F4C3417A255E0D2DC49A2B6AB8F73AAC70566",
                     "\u200E087c2825882a917093e485ec0d400c52c4ff7c7a",
                     "\u200E0D3503BA760D79208664EB242790D908CAD94D70",
                     "\u200E0d78c8e935f04e9aaf4b3b483e1dfa60ce5c4602",
                     "12d4872bc3ef019e7e0b6f132480ae29db5b1ca3",
                     "14e9eee313c7c696fda60c03ac1e8615fbcdc1b3",
                     "194BCC554216F9E514A8C76DF4406CA01C95E6AB",
                     "\u200E197a4aebdb25f0170079bb8c73cb2d655e0018a4",
                     "\u200E29F99406A394B3F570863BA709DBD629681019BE",
                     "2cdac5a156aaeaf328a09a944e130e4c1870e6b4",
                     "48e024a64dd2dd7c3a121bc03b0192d0724c148f",
                     "\u200E3103B8559B1F54F992E93E7E5E7F8669DD872193",
                     "32F30882622B87CF8856C63DB873DF0853B4DD27",
                     "\u200E48E024A64DD2DD7C3A121BC03B0192D0724C148F",
                     "\u200E495847a93187cfb8c71f840cb7b41497ad95c64f",
                     "\u200E4EA167AFF233D55252BA00E88FF9686001F76C9C",
                     "\u200E4eb6d578499b1ccf5f581ead56be3d9b6744a5e5",
                     "\u200E4ED906C8DD5648052FB2194F405506B84E9255D7",
                     "\u200E4FAC44FB51C81ADEA5EA87413657984F5D127598",
                     "52495394309dd6ed3e41b562abbcc33888a69c9e",
                     "\u200E57618828FC5D838BEFC832DD5144337A35AE7421",
                     "5c52cfda009e757a2a096f8c9dcb8f214aff794a",
                     "58455389CF1D0CD6A08E3CE216F65ADFF7A86408",
                     "5ea07bca7948aa8f74875f67f8a67d76cd91a3e9",
                     "630105053d531f3f61e8f36dd7e22ca872d469e0",
                     "742C3192E607E424EB4549542BE1BBC53E6174E2",
                     "\u200E7FB04AAAF7A289857356AE1CD5F8FE20AA9881A8",
                     "885926FD4E17BFD8FD3A9105AAC30D532D0CFDCB",
                     "8FBE4D070EF8AB1BCCAF2A9D5CCAE7282A2C66B3",
                     "\u200E9549B6A6CC9AD86789710820F5C82CFA6CA70D32",
                     "9DC2D09D1C34A7DBB52FD459F06B6DAC949F5385",
                     "a1db6393916f17e4185509400415c70240b0ae6b",
                     "B105D14DC20BD133C6F6B1A2C98545FFC80DB63F",
                     "\u200Ebec66acc61a3e0fd22f70be1da74302ef42b3e84",
                     "\u200Ebfa5731783161121244034554512adae0aeedcc0",
                     "c818bcdc5fa50807ddc42480adf5c1c1189c75e2",
                     "\u200ED566EA75A379B6006AA1D102E9A81A42C9384FAC",
                     "\u200ED8FD5454A7201930810FF3E1458884037DB2DF89",
                     "E8DB74E5FC68E47EF02EB8F575ECC9EEF255515E",
                     "fb18d839a78c599c965681fab70c2b044ef7a3f5"
                     };
        }
        /// <summary>
        /// Reads the signer certificate embedded in the file. Returns FileTrusted when its
        /// thumbprint is in the list, NotEvritraCertificate when it is not, FileNotSigned when no
        /// signer comes back, and the same path errors as GetTrustStatus.
        /// </summary>
        private static TrustStatus EvritraCertificateStatus(string fileName)
        {
            TrustStatus evritraCert = TrustStatus.UntrustedFile;
            try
            {
                TrustStatus trustStatus = TrustStatus.FileTrusted;
                var validThumbprints = GetValidThumprints();
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (File.Exists(fileName))
                    {
                        X509Certificate signer = X509Certificate.CreateFromSignedFile(fileName);
                        if (signer != null)
                        {
                            X509Certificate2 fileCert2 = new X509Certificate2(signer);
                            if (!string.IsNullOrEmpty(fileCert2.Thumbprint))
                            {
                                if (validThumbprints.FirstOrDefault(thumbprint => thumbprint.Trim('\u200E').Equals(fileCert2.Thumbprint, StringComparison.InvariantCultureIgnoreCase)) == null)
                                {
                                    trustStatus = TrustStatus.NotEvritraCertificate;
                                }
                            }
                        }
                        else
                        {
                            trustStatus = TrustStatus.FileNotSigned;
                        }
                    }
                    else
                        trustStatus = TrustStatus.FileNotFound;
                }
                else
                    trustStatus = TrustStatus.InValidFilenamePassed;
                // The result is copied only after every check has finished, so an exception above,
                // such as one raised while reading the file's signature, returns UntrustedFile
                // instead of a partial result.
                evritraCert = trustStatus;
            }
            catch { }
            return evritraCert;
        }
    }
}
