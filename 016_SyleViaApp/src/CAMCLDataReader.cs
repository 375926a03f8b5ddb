/*
 * Loads the native CL data import library through COM interop and wraps its shell object. Attach
 * must run first: it checks the certificate chain of cldimport.dll in the Bin64 folder, creates
 * the shell and hooks in a logger. TryUnfoldPath, TryReducePath, BeginReadProject,
 * CreateCLDInterpreter and SetToken fall back to a default or do nothing while Shell is null.
 * BeginReadProject and EndReadProject bracket one project's lifetime, and Detach unhooks the
 * logger and finalizes the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using STInpCLDataInterface;


namespace SyleVia.App
{
    class CAMCLDataReader
    {
        public IInpCLDShell Shell { get; private set; }

        public bool Attach()
        {
            InpLog.Info($"Current process path: {Process.GetCurrentProcess().MainModule.FileName}");
            string IIntPathTo = Assembly.GetExecutingAssembly().Location;
            InpLog.Info($"Current assembly path: {IIntPathTo}");
            // The target is one level above the assembly's folder. For example, an assembly at
            // ...\App\x.dll gives ...\Bin64\cldimport.dll, and GetFullPath removes the "..".
            IIntPathTo = Path.GetFullPath(Path.GetDirectoryName(IIntPathTo) + "\\..\\Bin64\\cldimport.dll");
            InpLog.Info($"Trying to load: {IIntPathTo}");
            // A failed certificate check returns before any CLDImport call, so Shell stays unset.
            if (!CheckSign(IIntPathTo)) return false;
            nint ShellPtr = CLDImport.InitNewInpCLDShell();
            // Wraps the raw interface pointer returned by the native side as a typed object.
            Shell = (IInpCLDShell)Marshal.GetTypedObjectForIUnknown(ShellPtr, typeof(IInpCLDShell));
            Shell?.SetExternalLogger(new STLogger());
            // Success means a shell object was obtained; nothing here checks that the logger was
            // accepted.
            return Shell is not null;
        }

        public void Detach()
        {
            if (Shell is not null) 
            {
                // The logger is cleared first, while the shell is still live, and only then is the
                // shell handed back for finalization.
                Shell.SetExternalLogger(null);
                CLDImport.FinalizeInpCLDShell(Marshal.GetIUnknownForObject(Shell));
            }
        }

        public string TryUnfoldPath(string ShortPath)
        {
            string Result = ShortPath;
            if (Shell is not null)
                Result = Shell.TryUnfoldPath(Result);
            return Result;
        }

        public string TryReducePath(string LongPath)
        {
            string Result = LongPath;
            if (Shell is not null)
                Result = Shell.TryReducePath(Result);
            return Result;
        }

        public IInpCLDProject BeginReadProject(string FileName)
        {
            IInpCLDProject Result = null;
            if (Shell is null)
                return Result;
            // The native reader receives the shell's IUnknown. A zero pointer means no project,
            // and null is returned.
            nint ProjectPtr = CLDImport.BeginReadCAMProject(Marshal.GetIUnknownForObject(Shell), FileName);
            if (ProjectPtr != nint.Zero)
            {
                Result = (IInpCLDProject)Marshal.GetTypedObjectForIUnknown(ProjectPtr, typeof(IInpCLDProject));
            }
            return Result;
        }

        public void EndReadProject(ref IInpCLDProject Project)
        {
            // The pointer is taken before the caller's reference is cleared, so the caller's
            // variable is null after the call.
            var ProjPtr = Marshal.GetIUnknownForObject(Project);
            Project = null;
            if (ProjPtr != nint.Zero)
                CLDImport.EndReadCAMProject(ProjPtr);
        }

        public IInpCLDInterpreter CreateCLDInterpreter()
        {
            IInpCLDInterpreter Result = null;
            if (Shell is null)
                return Result;
            // This is the fixed class ID of the interpreter object requested from the shell.
            Guid clsid = new Guid("B9E9BA4C-D120-4558-84F1-96C25EBD81E4");
            Result = (IInpCLDInterpreter)Marshal.GetTypedObjectForIUnknown(
                Marshal.GetIUnknownForObject(Shell.CreateObject(clsid)),
                typeof(IInpCLDInterpreter)
                );
            return Result;
        }

        public void SetToken(string tokenStr)
        {
            if (Shell is null)
                return;
            // Invalid Base64 makes Convert.FromBase64String throw. A decoded length other than 24
            // bytes is ignored without error.
            var tokenBytes = Convert.FromBase64String(tokenStr);
            if (tokenBytes.Length == 24)
            {
                TProcessToken Token;
                // Splits the 24 bytes into six 32-bit words at offsets 0, 4, 8, 12, 16 and 20,
                // read by BitConverter in the machine's byte order.
                Token.Part0 = BitConverter.ToUInt32(tokenBytes, 0);
                Token.Part1 = BitConverter.ToUInt32(tokenBytes, 4);
                Token.Part2 = BitConverter.ToUInt32(tokenBytes, 8);
                Token.Part3 = BitConverter.ToUInt32(tokenBytes, 12);
                Token.Part4 = BitConverter.ToUInt32(tokenBytes, 16);
                Token.Part5 = BitConverter.ToUInt32(tokenBytes, 20);
                Shell.SetProcessToken(Token);
            }
        }

        private bool CheckSign(string fileName)
        {
            bool Result = CertVerify(fileName, out string certSubject);
            InpLog.Info($"Certificate check for {fileName}: {Result} {certSubject}");
            return Result;
        }

        private bool CertVerify(string fileName, out string certSubject) 
        {
            certSubject = "";
            bool Result = false;
            try
            {
                using (X509Certificate2 Cert2 = new X509Certificate2(fileName))
                using (X509Chain Chain = new X509Chain())
                {
                    if (Chain.ChainPolicy is not null)
                    {
                        // Revocation is not checked. The listed time-validity, unknown-authority
                        // and unknown-revocation conditions do not fail the chain build.
                        Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        Chain.ChainPolicy.VerificationFlags =
                            X509VerificationFlags.IgnoreNotTimeValid |
                            X509VerificationFlags.IgnoreCtlNotTimeValid |
                            X509VerificationFlags.IgnoreNotTimeNested |
                            X509VerificationFlags.AllowUnknownCertificateAuthority |
                            X509VerificationFlags.IgnoreEndRevocationUnknown |
                            X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
                            X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                            X509VerificationFlags.IgnoreRootRevocationUnknown;
                    }
                    // The result is whatever Build reports under that policy. On success the
                    // certificate subject is returned for logging; on failure each chain status is
                    // logged.
                    Result = Chain.Build(Cert2);
                    InpLog.Info($"Chain building status: {Result}");
                    if (Result)
                        certSubject = Cert2.Subject;
                    else
                    {
                        foreach(var ChainStatus in Chain.ChainStatus)
                        {
                            InpLog.Error($"Chain error: {ChainStatus.Status} {ChainStatus.StatusInformation}");
                        }
                    }
                } 
            }
            catch (Exception E)
            {
                // Any exception, such as a file without a readable certificate, is logged and the
                // method returns false.
                InpLog.Exception(E);
            }
            return Result;
        }
    }
}
