using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace TelveRia.Setting
{
    ///<summary>
    /// This class facilitates fetching the Trust Status on a Specified File  
    /// and a Helper method to get the Chain Info for troubleshooting purposes. 
    ///</summary> 
    public sealed class FileValidator
    {
        /// <summary>
        /// Represents all the possible outcomes or 'Trust' Testing results of a given file. 
        /// </summary>
        public enum TrustStatus
        {
            FileTrusted = 0,
            NotEvritraCertificate = 1,
            FileNotFound = 2,
            InValidFilenamePassed = 3,
            CertificateContentsInvalid = 4,
            FileNotSigned = 5,
            WinVerifyTrustFailed = 6,
            UntrustedFile = 7
        }

        /// This structure passes information about the class of object 
        /// being passed to WinVerifyTrust. It is used when calling the 
        /// function indicating that the object being passed is of the type  
        /// WINTRUST_FILE_INFO or one of several other options. 
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WINTRUST_FILE_INFO : IDisposable
        {
            private uint cbStruct;

            [MarshalAs(UnmanagedType.LPTStr)]
            private string pcwszFilePath;

            private System.IntPtr hFile;

            private System.IntPtr pgKnownSubject;

            /// contructor 
            public WINTRUST_FILE_INFO(string fileName, System.Guid subject)
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                pcwszFilePath = fileName;
                if (subject != System.Guid.Empty)
                {
                    pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(System.Guid)));
                    Marshal.StructureToPtr(subject, pgKnownSubject, true);
                }
                else
                {
                    pgKnownSubject = System.IntPtr.Zero;
                }
                hFile = System.IntPtr.Zero;
            }

            public void Dispose()
            {
                Dispose(true);
            }

            private void Dispose(bool disposing)
            {
                if (pgKnownSubject != System.IntPtr.Zero)
                {
                    Marshal.DestroyStructure(this.pgKnownSubject, typeof(System.Guid));
                    Marshal.FreeHGlobal(this.pgKnownSubject);
                }
            }
        }

        /// This structure passes information about the class of object
        /// being passed to WinVerifyTrust. It is used when calling the
        /// function indicating that the object being passed is of the type 
        /// WINTRUST_FILE_INFO or one of several other options.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]        
        internal struct WINTRUST_DATA : IDisposable
        {
            private uint cbStruct;

            private System.IntPtr pPolicyCallbackData;

            private System.IntPtr pSIPCallbackData;

            private UiChoice dwUIChoice;

            private RevocationCheckFlags fdwRevocationChecks;

            private UnionChoice dwUnionChoice;

            private System.IntPtr pInfoStruct;

            private StateAction dwStateAction;

            private System.IntPtr hWVTStateData;

            private System.IntPtr pwszURLReference;

            private TrustProviderFlags dwProvFlags;

            private UIContext dwUIContext;

            /// contructor 
            public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
            {
                this.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                this.pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                Marshal.StructureToPtr(fileInfo, this.pInfoStruct, false);
                this.dwUnionChoice = UnionChoice.File;
                this.pPolicyCallbackData = System.IntPtr.Zero;
                this.pSIPCallbackData = System.IntPtr.Zero;
                this.dwUIChoice = UiChoice.NoUI;
                this.fdwRevocationChecks = RevocationCheckFlags.None;
                this.dwStateAction = StateAction.Ignore;
                this.hWVTStateData = System.IntPtr.Zero;
                this.pwszURLReference = System.IntPtr.Zero;
                this.dwProvFlags = TrustProviderFlags.RevocationCheckNone;
                this.dwUIContext = UIContext.Execute;
            }

            public void Dispose()
            {
                Dispose(true);
            }

            private void Dispose(bool disposing)
            {
                if (this.dwUnionChoice == UnionChoice.File)
                {
                    WINTRUST_FILE_INFO info = new WINTRUST_FILE_INFO();
                    Marshal.PtrToStructure(this.pInfoStruct, info);
                    info.Dispose();
                    Marshal.DestroyStructure(this.pInfoStruct, typeof(WINTRUST_FILE_INFO));
                }
                Marshal.FreeHGlobal(this.pInfoStruct);
            }
        }        

        ///<summary> 
        /// This is a safe handle for disposing of the pointer to our structure when we are done. 
        ///</summary> 
        internal sealed class UnmanagedPointer : IDisposable
        {
            private System.IntPtr m_ptr;
            private AllocMethod m_meth;

            internal UnmanagedPointer(System.IntPtr ptr, AllocMethod method)
            {
                this.m_meth = method;
                this.m_ptr = ptr;
            }

            ~UnmanagedPointer()
            {
                Dispose(false);
            }

            private void Dispose(bool disposing)
            {
                if (this.m_ptr != System.IntPtr.Zero)
                {
                    if (this.m_meth == AllocMethod.HGlobal)
                    {
                        Marshal.FreeHGlobal(m_ptr);
                    }
                    else if (this.m_meth == AllocMethod.CoTaskMem)
                    {
                        Marshal.FreeCoTaskMem(m_ptr);
                    }
                    this.m_ptr = System.IntPtr.Zero;
                }
                if (disposing)
                {
                    System.GC.SuppressFinalize(this);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public static implicit operator System.IntPtr(UnmanagedPointer ptr)
            {
                return ptr.m_ptr;
            }
        }

        internal enum AllocMethod
        {
            HGlobal,
            CoTaskMem
        };

        enum UnionChoice
        {
            File = 1,
            Catalog,
            Blob,
            Signer,
            Cert
        };

        enum UiChoice
        {
            All = 1,
            NoUI,
            NoBad,
            NoGood
        };

        enum RevocationCheckFlags
        {
            None = 0,
            WholeChain
        };

        enum StateAction
        {
            Ignore = 0,
            Verify,
            Close,
            AutoCache,
            AutoCacheFlush
        };

        enum TrustProviderFlags
        {
            UseIE4Trust = 1,
            NoIE4Chain = 2,
            NoPolicyUsage = 4,
            RevocationCheckNone = 16,
            RevocationCheckEndCert = 32,
            RevocationCheckChain = 64,
            RecovationCheckChainExcludeRoot = 128,
            Safer = 256,
            HashOnly = 512,
            UseDefaultOSVerCheck = 1024,
            LifetimeSigning = 2048
        };

        enum UIContext
        {
            Execute = 0,
            Install
        };

        [DllImport("Wintrust.dll", EntryPoint = "WinVerifyTrust")]
        static extern uint WinVerifyTrust(
            System.IntPtr hWnd,
            [In] System.IntPtr pgActionID,
            [In] System.IntPtr pWinTrustData);

        /// <summary>
        /// This is a helper function that facilitates getting the Certificate Thumbprint for the given file (if Available). 
        /// Usually used for troubleshooting the return value of the 'TrustStatus GetTrustStatus(string fileName)' method. 
        /// </summary>
        /// <param name="fileName">full filename (including path) as string</param>
        /// <param name="displayCorrectChainsAlso">Set it to 'true' if you want this method to also return correct chain information in addition to 'status-revoked' chains</param>
        /// <returns></returns>
        public static StringBuilder GetChainInfo(string fileName, bool displayCorrectChainsAlso)
        {
            StringBuilder chainResults = new StringBuilder();
            var validThumbprints = GetValidThumprints();
            bool chainStatusFlag = false;
            try
            {
                // Use 'CreateFromSignedFile' instead of 'CreateFromCertFile' because 'CreateFromCertFile' 
                // can only load certificate files, not actual executable files 
                if (!(string.IsNullOrEmpty(fileName)) && System.IO.File.Exists(fileName))
                {
                    // Extract the certificate from the file 
                    X509Certificate cert = X509Certificate.CreateFromSignedFile(fileName);

                    // Check if the cert is valid and is of expected company  
                    if ((cert != null) && (cert.Subject.IndexOf("EVRITRA", 0, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        chainResults.AppendLine(fileName);
                        X509Chain fileCertChain = new X509Chain();
                        X509Certificate2 fileCert = new X509Certificate2(cert);
                        // Don't check for revocation as you don't have the Internet! 
                        fileCertChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        fileCertChain.Build(fileCert);

                        var certEnumerator = fileCertChain.ChainElements.GetEnumerator();
                        while (certEnumerator.MoveNext())
                        {
                            var element = certEnumerator.Current;
                            if ((element != null) && (element.Certificate != null) && (!string.IsNullOrEmpty(element.Certificate.Thumbprint)))
                            {
                                chainResults.Append("\t");
                                chainResults.Append(element.Certificate.Thumbprint);
                                chainResults.Append("\t");
                                chainResults.AppendLine(element.Certificate.Subject);

                                if (validThumbprints.FirstOrDefault(thumbprint => thumbprint.Equals(element.Certificate.Thumbprint, StringComparison.InvariantCultureIgnoreCase)) == null)
                                {
                                    chainStatusFlag = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            if (!displayCorrectChainsAlso && !chainStatusFlag)
            {
                chainResults = null;
            }
            return chainResults;
        }

        /// <summary>
        /// GetTrustStatus - This is the class's public & static method which facilitates 
        /// fetching the actual trust result of any given file. 
        /// </summary>
        /// <param name="fileName">full filename (including path) as string</param>
        /// <returns></returns>
        public static TrustStatus GetTrustStatus(string fileName)
        {
            TrustStatus trustStatus = TrustStatus.UntrustedFile;
            try
            {
                // Validate Filename 
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        // Check if 'file' is trusted/owned by WinTrust certificates 
                        trustStatus = WinVerifyTrust(fileName);
                        if (trustStatus == TrustStatus.FileTrusted)
                        {
                            // File is trusted by WinTrust certificates 
                            // But WinVerifyTrust doesn't guarantee the trust to ONLY the given Certificate - 'EVRITRA' 
                            // It may be trusted by any other certificate (like 'THAWTE') as well. 
                            // Let us go a step further to verify if its is actually trusted by our required 'Evritra Certificates' 
                            trustStatus = EvritraCertificateStatus(fileName);
                        }
                    }
                    else
                    {
                        // Specified file is not Found  
                        trustStatus = TrustStatus.FileNotFound;
                    }
                }
                else
                {
                    // Invalid Filename            
                    trustStatus = TrustStatus.InValidFilenamePassed;
                }
            }
            catch (Exception)
            {
            }
            return trustStatus;
        }

        /// <summary>
        /// WinVerifyTrust - This method uses the WinVerifyTrust windows API internally to check the authenticity
        /// of the file Digital signature. 
        /// </summary>
        /// <param name="fileName">full filename (including path) as string</param>
        /// <returns></returns> 
        private static TrustStatus WinVerifyTrust(string fileName)
        {
            TrustStatus wintrustStatus = TrustStatus.WinVerifyTrustFailed;

            Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

            // InfoStruct 
            using (WINTRUST_FILE_INFO infoStruct = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            {
                // UnmanagedPointer 
                using (Setting.FileValidator.UnmanagedPointer guidPtr = new FileValidator.UnmanagedPointer(System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.Guid))), AllocMethod.HGlobal))
                {
                    // UnmanagedPointer 
                    using (FileValidator.UnmanagedPointer wvtDataPtr = new FileValidator.UnmanagedPointer(System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
                    {
                        // WintrustData 
                        WINTRUST_DATA wvtData = new WINTRUST_DATA(infoStruct);
                        System.IntPtr intPtrGuidPtr = (System.IntPtr)guidPtr;
                        System.IntPtr intPtrWvtDataPtr = (System.IntPtr)wvtDataPtr;
                        Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, intPtrGuidPtr, true);
                        Marshal.StructureToPtr(wvtData, intPtrWvtDataPtr, true);
                        if (WinVerifyTrust(System.IntPtr.Zero, intPtrGuidPtr, intPtrWvtDataPtr) == 0)
                        {
                            wintrustStatus = TrustStatus.FileTrusted;
                        }
                    }
                }
            }
            return wintrustStatus;
        }

        /// <summary>
        /// Defines a list of Valid Thumprints for all types/editions of Evritra Certificates.
        /// </summary>
        private static List<string> GetValidThumprints()
        {
            return new List<string>()
            {
               "007790f6561dad89b0bcd85585762495e358f8a5",
"01E88C4B67D0A17C8199DAAAFBB6E4D1C9AE078F",
"037F4C3417A255E0D2DC49A2B6AB8F73AAC70566",
"087c2825882a917093e485ec0d400c52c4ff7c7a",
"0D3503BA760D79208664EB242790D908CAD94D70",
"0d78c8e935f04e9aaf4b3b483e1dfa60ce5c4602",
"12d4872bc3ef019e7e0b6f132480ae29db5b1ca3",
"14e9eee313c7c696fda60c03ac1e8615fbcdc1b3",
"194BCC554216F9E514A8C76DF4406CA01C95E6AB",
"197a4aebdb25f0170079bb8c73cb2d655e0018a4",
"29F99406A394B3F570863BA709DBD629681019BE",
"2cdac5a156aaeaf328a09a944e130e4c1870e6b4",
"48e024a64dd2dd7c3a121bc03b0192d0724c148f",
"3103B8559B1F54F992E93E7E5E7F8669DD872193",
"32F30882622B87CF8856C63DB873DF0853B4DD27",
"48E024A64DD2DD7C3A121BC03B0192D0724C148F",
"495847a93187cfb8c71f840cb7b41497ad95c64f",
"4EA167AFF233D55252BA00E88FF9686001F76C9C",
"4eb6d578499b1ccf5f581ead56be3d9b6744a5e5",
"4ED906C8DD5648052FB2194F405506B84E9255D7",
"4FAC44FB51C81ADEA5EA87413657984F5D127598",
"52495394309dd6ed3e41b562abbcc33888a69c9e",
"57618828FC5D838BEFC832DD5144337A35AE7421",
"5c52cfda009e757a2a096f8c9dcb8f214aff794a",
"58455389CF1D0CD6A08E3CE216F65ADFF7A86408",
"5ea07bca7948aa8f74875f67f8a67d76cd91a3e9",
"630105053d531f3f61e8f36dd7e22ca872d469e0",
"742C3192E607E424EB4549542BE1BBC53E6174E2",
"7FB04AAAF7A289857356AE1CD5F8FE20AA9881A8",
"885926FD4E17BFD8FD3A9105AAC30D532D0CFDCB",
"8FBE4D070EF8AB1BCCAF2A9D5CCAE7282A2C66B3",
"9549B6A6CC9AD86789710820F5C82CFA6CA70D32",
"9DC2D09D1C34A7DBB52FD459F06B6DAC949F5385",
"a1db6393916f17e4185509400415c70240b0ae6b",
"B105D14DC20BD133C6F6B1A2C98545FFC80DB63F",
"bec66acc61a3e0fd22f70be1da74302ef42b3e84",
"bfa5731783161121244034554512adae0aeedcc0",
"c818bcdc5fa50807ddc42480adf5c1c1189c75e2",
"D566EA75A379B6006AA1D102E9A81A42C9384FAC",
"D8FD5454A7201930810FF3E1458884037DB2DF89",
"E8DB74E5FC68E47EF02EB8F575ECC9EEF255515E",
"fb18d839a78c599c965681fab70c2b044ef7a3f5"
            };

        }

        /// <summary>
        /// EvritraCertificateStatus - This method uses the (.Net based) X509Certificate API to check 
        /// the 'trust' of the digital signature once again against specific Evritra certificates.
        /// 
        /// Criteria: The file should be signed by one of the listed certificates in the 'ValidThumbprints' collection. 
        /// </summary>
        /// <param name="fileName">string - full filename (including path) as string</param>
        /// <returns></returns>
        private static TrustStatus EvritraCertificateStatus(string fileName)
        {
            TrustStatus fileTrustStatus = TrustStatus.UntrustedFile;
            try
            {
                TrustStatus fileTrustStatusTemp = TrustStatus.FileTrusted;
                var validThumbprints = GetValidThumprints();
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        // Extract the certificate from the file 
                        // Use 'CreateFromSignedFile' instead of 'CreateFromCertFile' because 'CreateFromCertFile' 
                        // can only load certificate files, not actual executable files 
                        X509Certificate cert = X509Certificate.CreateFromSignedFile(fileName);

                        // Check if the certificate was 'Signed'  
                        if (cert != null)
                        {
                            X509Certificate2 fileCert2 = new X509Certificate2(cert);
                            if (!string.IsNullOrEmpty(fileCert2.Thumbprint))
                            {
                                // Compare - only if thumbprint is non-null/empty. 
                                // Do not want to end up having 'null' thumprint in valid thumbprint collection !! 
                                if (validThumbprints.FirstOrDefault(thumbprint => thumbprint.Equals(fileCert2.Thumbprint, StringComparison.InvariantCultureIgnoreCase)) == null)
                                {
                                    fileTrustStatusTemp = TrustStatus.NotEvritraCertificate;
                                }
                            }
                        }
                        else
                        {
                            // File does not have any signature at all. 
                            fileTrustStatusTemp = TrustStatus.FileNotSigned;
                        }
                    }
                    else
                    {
                        // specified file is not present 
                        fileTrustStatusTemp = TrustStatus.FileNotFound;
                    }
                }
                else
                {
                    // invalid filename passed 
                    fileTrustStatusTemp = TrustStatus.InValidFilenamePassed;
                }
                fileTrustStatus = fileTrustStatusTemp;
            }
            catch (Exception)
            {
            }
            return fileTrustStatus;
        }
    }
}
