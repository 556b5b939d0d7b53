/*
 * Runs the system WinVerifyTrust check on a file and collects the signer certificates it reports,
 * each paired with a verification time. LoadCertificates first verifies the file once without
 * keeping state, and any nonzero result returns an empty list. Where a signature-settings buffer
 * is used, that call also reports the count of secondary signatures. The method then re-verifies
 * each signature by index with state kept, reads signers from the provider data, and closes the
 * state each time. VerifyEmbeddedSignature accepts a file only when that list is non-empty and
 * every entry has both a certificate and a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace appupdatercommon.utilities
{
    /// <summary>
    /// This class allows users of our application-update library the ability to determine whether an 
    /// existing file on their system passes signature checks as seen by Microsoft Windows 
    /// (i.e., that their cert chains up to a trusted root CA)
    /// </summary>
    public static class WinTrust
    {
        #region structs for various Cryptographic methods

        /// <summary>
        /// Marshalled by pointer to WinVerifyTrust, so field order and types must match the native
        /// layout; cbStruct is taken from Marshal.SizeOf of this definition.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            internal int cbStruct;
            internal IntPtr pPolicyCallbackData;
            internal IntPtr pSIPClientData;
            internal int dwUIChoice;
            internal int fdwRevocationChecks;
            internal int dwUnionChoice;
            internal IntPtr pFile;
            internal int dwStateAction;
            internal IntPtr hWVTStateData;
            internal IntPtr pwszURLReference;
            internal int dwProvFlags;
            internal int dwUIContext;
            internal IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Identifies the file by path only; hFile and pgKnownSubject stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            internal int cbStruct;
            internal IntPtr pcwszFilePath;
            internal IntPtr hFile;
            internal IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Used in both directions: the first call writes cSecondarySigs back into the buffer, and
        /// before each later pass the loop writes dwIndex with the specific-verify flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_SIGNATURE_SETTINGS
        {
            internal int cbStruct;
            internal int dwIndex;
            internal int dwFlags;
            internal int cSecondarySigs;
            internal int dwVerifiedSigIndex;
            internal IntPtr pCryptoPolicy;
        }

        /// <summary>
        /// Only read: recovered from the state handle to get the signer count and the system time
        /// that signer times are compared against.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_DATA
        {
            internal int cbStruct;
            internal IntPtr pWintrustData;
            internal bool fOpenedFile;
            internal IntPtr hWndParent;
            internal IntPtr pgActionID;
            internal IntPtr hProv;
            internal int dwError;
            internal int dwRegSecuritySettings;
            internal int dwRegPolicySettings;
            internal IntPtr psPfns;
            internal int cdwTrustStepErrors;
            internal IntPtr padwTrustStepErrors;
            internal int chStores;
            internal IntPtr pahStores;
            internal int dwEncoding;
            internal IntPtr hMsg;
            internal int csSigners;
            internal IntPtr pasSigners;
            internal int csProvPrivData;
            internal IntPtr pasProvPrivData;
            internal int dwSubjectChoice;
            internal IntPtr pPDSip;
            internal IntPtr pszUsageOID;
            internal bool fRecallWithState;
            internal System.Runtime.InteropServices.ComTypes.FILETIME sftSystemTime;
            internal IntPtr pszCTLSignerUsageOID;
            internal int dwProvFlags;
            internal int dwFinalError;
            internal IntPtr pRequestUsage;
            internal int dwTrustPubSettings;
            internal int dwUIStateFlags;
        }

        /// <summary>
        /// Per-signer record; sftVerifyAsOf supplies the time paired with each certificate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_SGNR
        {
            internal int cbStruct;
            internal System.Runtime.InteropServices.ComTypes.FILETIME sftVerifyAsOf;
            internal int csCertChain;
            internal IntPtr pasCertChain;
            internal int dwSignerType;
            internal IntPtr psSigner;
            internal int dwError;
            internal int csCounterSigners;
            internal IntPtr pasCounterSigners;
            internal IntPtr pChainContext;
        }

        /// <summary>
        /// Only cbStruct and pCert are read; pCert is a native certificate context handed to
        /// X509Certificate2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_CERT
        {
            internal int cbStruct;
            internal IntPtr pCert;
            internal bool fCommercial;
            internal bool fTrustedRoot;
            internal bool fSelfSigned;
            internal bool fTestCert;
            internal int dwRevokedReason;
            internal int dwConfidence;
            internal int dwError;
            internal IntPtr pTrustListContext;
            internal bool fTrustListSignerCert;
            internal IntPtr pCtlContext;
            internal int dwCtlError;
            internal bool fIsCyclic;
            internal IntPtr pChainElement;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_ALGORITHM_IDENTIFIER
        {
            internal IntPtr pszObjId;
            internal CRYPT_INTEGER_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_INTEGER_BLOB
        {
            internal int cbData;
            internal IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CMSG_SIGNER_INFO
        {
            internal int dwVersion;
            internal CRYPT_INTEGER_BLOB Issuer;
            internal CRYPT_INTEGER_BLOB SerialNumber;
            internal CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            internal CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            internal CRYPT_INTEGER_BLOB EncryptedHash;
            internal CRYPT_ATTRIBUTES AuthAttrs;
            internal CRYPT_ATTRIBUTES UnauthAttrs;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_ATTRIBUTES
        {
            internal int cAttr;
            internal IntPtr rgAttr;
        }

        #endregion

        #region constants

        private const int SGNR_TYPE_TIMESTAMP = 0x00000010;

        private const int WTD_UI_NONE = 2;

        private const int WTD_CHOICE_FILE = 1;

        private const int WTD_REVOKE_NONE = 0;
        private const int WTD_REVOKE_WHOLECHAIN = 1;

        /// <summary>
        /// IGNORE is used for the first pass, VERIFY keeps provider state so it can be read, and
        /// CLOSE releases that state.
        /// </summary>
        private const int WTD_STATEACTION_IGNORE = 0x00000000;
        private const int WTD_STATEACTION_VERIFY = 0x00000001;
        private const int WTD_STATEACTION_CLOSE = 0x00000002;

        private const int WTD_REVOCATION_CHECK_NONE = 0x00000010;
        private const int WTD_REVOCATION_CHECK_CHAIN = 0x00000040;

        private const int WTD_UICONTEXT_EXECUTE = 0;

        private const int WSS_VERIFY_SPECIFIC = 0x00000001;
        private const int WSS_GET_SECONDARY_SIG_COUNT = 0x00000002;

        #endregion

        #region DLL imports

        /// <summary>
        /// A result of 0 means the signature verified; LoadCertificates branches on this value
        /// after every call.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        static extern int WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWVTData);

        /// <summary>
        /// Turns the hWVTStateData handle left by a VERIFY pass into a pointer to provider data,
        /// valid only until that state is closed.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        static extern IntPtr WTHelperProvDataFromStateData(IntPtr hStateData);

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr pProvData, int idxSigner, bool fCounterSigner, int idxCounterSigner);

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        static extern IntPtr WTHelperGetProvCertFromChain(IntPtr pSgnr, int idxCert);

        #endregion

        /// <summary>
        /// Every return hands back the same list, empty when verification fails; an entry is added
        /// only for signers whose certificate record is filled in, and its DateTime stays
        /// DateTime.MinValue unless the time test below passes.
        /// </summary>
        public static List<KeyValuePair<X509Certificate2, DateTime>> LoadCertificates(string fileName)
        {
            List<KeyValuePair<X509Certificate2, DateTime>> result = new List<KeyValuePair<X509Certificate2, DateTime>>();

            //{00AAC56B-CD44-11d0-8CC2-00C04FC295EE} - GenericActionID

            IntPtr pFileName = Marshal.StringToHGlobalAuto(fileName);
            // No parent window is passed, matching the no-UI choice set below.
            IntPtr hWnd = IntPtr.Zero;
            // The GUID is passed by pointer, so its bytes are copied into unmanaged memory further
            // down.
            Guid guidAction = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            byte[] actionBytes = guidAction.ToByteArray();
            try
            {
                WINTRUST_FILE_INFO fInfo = new WINTRUST_FILE_INFO();
                // The native side reads cbStruct to know which layout it received, so it must be
                // the marshalled size.
                fInfo.cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                fInfo.pcwszFilePath = pFileName;
                fInfo.hFile = IntPtr.Zero;
                fInfo.pgKnownSubject = IntPtr.Zero;
                // Each AllocHGlobal has its own try/finally, so the buffer is freed even when a
                // later step throws or the method returns early.
                IntPtr pFile = Marshal.AllocHGlobal(fInfo.cbStruct);
                try
                {
                    Marshal.StructureToPtr(fInfo, pFile, false);

                    WINTRUST_DATA data = new WINTRUST_DATA();
                    data.cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
                    data.pPolicyCallbackData = IntPtr.Zero;
                    data.pSIPClientData = IntPtr.Zero;
                    data.dwUIChoice = WTD_UI_NONE;
                    data.fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN;
                    data.dwUnionChoice = WTD_CHOICE_FILE;
                    data.pFile = pFile;
                    // The first pass keeps no state, so nothing has to be closed before the
                    // per-signature loop.
                    data.dwStateAction = WTD_STATEACTION_IGNORE;
                    data.hWVTStateData = IntPtr.Zero;
                    data.pwszURLReference = IntPtr.Zero;
                    data.dwProvFlags = WTD_REVOCATION_CHECK_CHAIN;
                    data.dwUIContext = WTD_UICONTEXT_EXECUTE;
                    data.pSignatureSettings = IntPtr.Zero;

                    WINTRUST_SIGNATURE_SETTINGS sigSettings = new WINTRUST_SIGNATURE_SETTINGS();
                    bool bIsWin8OrGreater = Environment.OSVersion.Version > new Version(6, 2, 0, 0);
                    IntPtr pSigSettings = IntPtr.Zero;
                    if (bIsWin8OrGreater)
                    {
                        sigSettings.cbStruct = Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS));
                        sigSettings.dwIndex = 0;
                        // Asking for the secondary count makes the first call report how many
                        // signatures exist beyond the primary.
                        sigSettings.dwFlags = WSS_GET_SECONDARY_SIG_COUNT;
                        sigSettings.cSecondarySigs = 0;
                        sigSettings.dwVerifiedSigIndex = 0;
                        sigSettings.pCryptoPolicy = IntPtr.Zero;
                        pSigSettings = Marshal.AllocHGlobal(sigSettings.cbStruct);
                        Marshal.StructureToPtr(sigSettings, pSigSettings, false);
                        data.pSignatureSettings = pSigSettings;
                    }
                    try
                    {
                        IntPtr pGuidAction = Marshal.AllocHGlobal(actionBytes.Length);
                        try
                        {
                            Marshal.Copy(actionBytes, 0, pGuidAction, actionBytes.Length);
                            IntPtr pData = Marshal.AllocHGlobal(data.cbStruct);
                            try
                            {
                                // data already holds pSignatureSettings, so this call and each
                                // later pass share the same settings buffer.
                                Marshal.StructureToPtr(data, pData, false);

                                int verifyResult = WinVerifyTrust(hWnd, pGuidAction, pData);

                                // This code and every other nonzero result both end with the
                                // still-empty list.
                                if (verifyResult == unchecked((int)0x800B0100))
                                {
                                    return result;
                                }
                                else if (verifyResult != 0)
                                {
                                    return result;
                                }

                                // Reads back the count the native side wrote into the buffer;
                                // without this, cSecondarySigs would stay at the 0 set above.
                                if (bIsWin8OrGreater)
                                {
                                    sigSettings = (WINTRUST_SIGNATURE_SETTINGS)Marshal.PtrToStructure(pSigSettings, typeof(WINTRUST_SIGNATURE_SETTINGS));
                                }

                                int sigCount;
                                {
                                    // Primary plus secondaries. Example: one secondary signature
                                    // gives cSecondarySigs = 1 and two passes, index 0 then 1;
                                    // with no settings buffer cSecondarySigs is the default 0 and
                                    // the loop runs once.
                                    sigCount = sigSettings.cSecondarySigs + 1;
                                    for (int i = 0; i < sigCount; i++)
                                    {
                                        // Selects which signature this pass verifies; with no
                                        // buffer the step is skipped and the single pass uses the
                                        // default signature.
                                        if (pSigSettings != IntPtr.Zero)
                                        {
                                            sigSettings.dwIndex = i;
                                            sigSettings.dwFlags = WSS_VERIFY_SPECIFIC;
                                            Marshal.StructureToPtr(sigSettings, pSigSettings, false);
                                        }

                                        // VERIFY keeps provider state for reading afterwards;
                                        // hWVTStateData is reset and the struct re-marshalled
                                        // because data still holds the previous pass's handle.
                                        data.dwStateAction = WTD_STATEACTION_VERIFY;
                                        data.hWVTStateData = IntPtr.Zero;
                                        Marshal.StructureToPtr(data, pData, false);

                                        verifyResult = WinVerifyTrust(hWnd, pGuidAction, pData);

                                        // A failing pass adds nothing and is not closed.
                                        if (verifyResult == 0)
                                        {
                                            try
                                            {
                                                // Reloads data to pick up the state handle the call
                                                // wrote into the unmanaged copy.
                                                data = (WINTRUST_DATA)Marshal.PtrToStructure(pData, typeof(WINTRUST_DATA));
                                                IntPtr pProvData = WTHelperProvDataFromStateData(data.hWVTStateData);
                                                CRYPT_PROVIDER_DATA cpd = (CRYPT_PROVIDER_DATA)Marshal.PtrToStructure(pProvData, typeof(CRYPT_PROVIDER_DATA));
                                                // csSigners bounds the loop; each index fetches a
                                                // non-countersigner record from the provider data.
                                                for (int i2 = 0; i2 < cpd.csSigners; i2++)
                                                {
                                                    IntPtr pSgnr = WTHelperGetProvSignerFromChain(pProvData, i2, false, 0);
                                                    CRYPT_PROVIDER_SGNR cps = (CRYPT_PROVIDER_SGNR)Marshal.PtrToStructure(pSgnr, typeof(CRYPT_PROVIDER_SGNR));
                                                    CMSG_SIGNER_INFO info = (CMSG_SIGNER_INFO)Marshal.PtrToStructure(cps.psSigner, typeof(CMSG_SIGNER_INFO));
                                                    // The signer index also serves as the certificate
                                                    // index in that signer's chain, so signer 0 yields
                                                    // the chain's first certificate.
                                                    IntPtr pCert = WTHelperGetProvCertFromChain(pSgnr, i2);
                                                    CRYPT_PROVIDER_CERT cpc = (CRYPT_PROVIDER_CERT)Marshal.PtrToStructure(pCert, typeof(CRYPT_PROVIDER_CERT));
                                                    X509Certificate2 cert = null;
                                                    // A zero cbStruct means the certificate record was
                                                    // not filled in, so cert stays null and the signer
                                                    // is skipped below.
                                                    if (cpc.cbStruct > 0)
                                                    {
                                                        cert = new X509Certificate2(cpc.pCert);
                                                    }

                                                    DateTime dt = DateTime.MinValue;
                                                    // The signer time is kept only when both its high
                                                    // and low words differ from the provider's system
                                                    // time; if either word matches, dt stays
                                                    // DateTime.MinValue, which VerifyEmbeddedSignature
                                                    // treats as a failure.
                                                    if (cps.sftVerifyAsOf.dwHighDateTime != cpd.sftSystemTime.dwHighDateTime &&
                                                        cps.sftVerifyAsOf.dwLowDateTime != cpd.sftSystemTime.dwLowDateTime)
                                                    {
                                                        // FILETIME is two 32-bit halves, and casting the low
                                                        // half to uint stops sign extension. Example: a low
                                                        // word of -1 as int would set all upper 32 bits, but
                                                        // as uint it adds only 0xFFFFFFFF below the shifted
                                                        // high word.
                                                        dt = DateTime.FromFileTimeUtc(((long)cps.sftVerifyAsOf.dwHighDateTime << 32) | (uint)cps.sftVerifyAsOf.dwLowDateTime);
                                                    }
                                                    

                                                    if (cert != null)
                                                    {
                                                        result.Add(new KeyValuePair<X509Certificate2, DateTime>(cert, dt));
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                // Runs even if reading the provider data throws,
                                                // releasing the state from this VERIFY pass before
                                                // the next index reuses pData.
                                                data.dwStateAction = WTD_STATEACTION_CLOSE;
                                                Marshal.StructureToPtr(data, pData, false);
                                                WinVerifyTrust(hWnd, pGuidAction, pData);
                                            }
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // Freed only after the loop, since every pass and every close
                                // reuses this one buffer.
                                Marshal.FreeHGlobal(pData);
                            }
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(pGuidAction);
                        }
                    }
                    finally
                    {
                        if (pSigSettings != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(pSigSettings);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pFile);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pFileName);
            }

            return result;
        }

        /// <summary>
        /// Returns false instead of throwing on any failure: an empty list, a null certificate, an
        /// unset time, or an exception from LoadCertificates.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string filename)
        {
            // Here we check that the executable has been signed in order to make sure it hasn't been 
            // tampered with and that is contains a certificate embedded on it

            try
            {
                List<KeyValuePair<X509Certificate2, DateTime>> certs =
                    LoadCertificates(filename);

                // If for some reason, we cannot check the signature and extract
                // the certificate then return false (to update or not to update?...)
                if (certs == null || certs.Count < 1)
                    return false;

                // Check all the certificates involved
                foreach (var cert in certs)
                {
                    X509Certificate2 certificate = cert.Key;
                    DateTime verifyAsOf = cert.Value;

                    // If the certificate of verifyAsOf are missing, end things now and return false
                    if (certificate == null || verifyAsOf == DateTime.MinValue)
                        return false;
                }

                // Reached only when at least one entry exists and every entry passed the checks
                // above.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
