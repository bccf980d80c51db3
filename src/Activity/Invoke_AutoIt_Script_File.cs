/*
 * Runs an AutoIt script as a workflow activity by starting the AutoIt interpreter as a hidden
 * child process and capturing its standard output and standard error. Execute first fills in
 * defaults for unset arguments, then resolves the interpreter executable, quotes the script path
 * and builds the command line. It waits up to the timeout, then publishes stdout to Output or
 * stderr to ErrorReturn. Every failure goes through ErrorReturn and is thrown only when
 * ContinueOnError is false.
 */
using System;
using System.Activities;
using System.ComponentModel;

namespace App_Invoker.AutoIt
{
    public class Invoke_AutoIt_Script_File : CodeActivity
    {
        #region Actifity arguments

        #region Common

        [Category("Common")]
        [DisplayName("ContinueOnError")]
        [Description("Specifies to continue executing the remaining activities even if the current activity failed. Only boolean values (True, False) are supported. Default value is false.")]
        public InArgument<bool> ContinueOnError { get; set; }

        #endregion

        #region Input

        [Category("Input")]
        [DisplayName("AutoItScriptFileName")]
        [Description("Path and name of the AutoIt script which should be invoked.")]
        [RequiredArgument]
        public InArgument<string> AutoItScriptFileName { get; set; }

        [Category("Input")]
        [DisplayName("Arguments")]
        [DefaultValue(null)]
        [Description("Command line parameters of the AutoIt script. Default value is null.")]
        public InArgument<string> Arguments { get; set; }

        [Category("Options")]
        [DisplayName("TimeOut")]
        [DefaultValue(-1)]
        [Description("Secifies the amount of time in milliseconds for the invoked AutoIt script to run, before the process is terminated. Default value is infinite (-1).")]
        public InArgument<int> TimeOut { get; set; }

        [Category("Options")]
        [DisplayName("x64")]
        [DefaultValue(true)]
        [Description("Flag if 64-bit or 32-bit version should be executed. Only boolean values are supported, true = 64-bit, false = 32-bit. Default value is true.")]
        public InArgument<bool> x64 { get; set; }

        [Category("Options")]
        [DisplayName("AutoItPath")]
        [DefaultValue(null)]
        [Description("Path to the AutoIt executables, if local available. Default value is null.")]
        public InArgument<string> AutoItPath { get; set; }

        [Category("Options")]
        [DisplayName("OutputDebug")]
        [DefaultValue(false)]
        [Description("Flag to send the output additional to the debug output of the local system. Only boolean values (True, False) are supported. Default value is false.")]
        public InArgument<bool> OutputDebug { get; set; }

        #endregion

        #region Output

        [Category("Output")]
        [DisplayName("Output")]
        [Description("The result of the AutoIt script. Fatal errors of AutoIt are redirected here.")]
        public OutArgument<string> Output { get; set; }

        [Category("Output")]
        [DisplayName("ErrorReturn")]
        [Description("In case of error explanatory text.")]
        public OutArgument<string> ErrorReturn { get; set; }

        #endregion

        #endregion

        protected override void Execute(CodeActivityContext context)
        {
            #region Common

            // An argument with no bound expression is given its documented default here, so the
            // later Get calls read a defined value.
            if (ContinueOnError.Expression == null)
            {
                ContinueOnError.Set(context, false);
            }            
            #endregion

            #region Input

            // An empty or whitespace-only path stops here: ErrorReturn is set, and the activity
            // either throws or returns without setting Output.
            if (string.IsNullOrEmpty(AutoItScriptFileName.Get(context).Trim()))
            {
                ErrorReturn.Set(context, "AutoIt script missed");
                if (!ContinueOnError.Get(context))
                {
                    throw new Exception("AutoIt script missed");
                }
                return;
            }
            if (string.IsNullOrEmpty(Arguments.Get(context)))
            {
                Arguments.Set(context, null);
            }

            #endregion

            #region Options

            if (TimeOut.Expression == null)
            {
                TimeOut.Set(context, -1);
            }
            if (x64.Expression == null)
            {
                x64.Set(context, true);
            }
            if (string.IsNullOrEmpty(AutoItPath.Get(context)))
            {
                AutoItPath.Set(context, null);
            }
            if (OutputDebug.Expression == null)
            {
                OutputDebug.Set(context, false);
            }

            #endregion

            // Picks the interpreter by bitness: x64 true gives AutoIt3_x64.exe, false gives
            // AutoIt3.exe.
            string Executable = string.Empty;

            if (x64.Get(context))
            {
                Executable = "AutoIt3_x64.exe";
            }
            else
            {
                Executable = "AutoIt3.exe";
            }

            // With AutoItPath "C:\AutoIt" and x64 true this yields "C:\AutoIt\AutoIt3_x64.exe".
            if (!string.IsNullOrEmpty(AutoItPath.Get(context)))
            {
                Executable = AutoItPath.Get(context) + "\\" + Executable;
            }
            else
            {
                // With no AutoItPath, the folder one level above this assembly is tried. For an
                // assembly in C:\pkg\lib that folder is C:\pkg. If the executable is not there,
                // the bare file name is passed on to Process.Start unchanged.
                string filePath = new Uri(typeof(Invoke_AutoIt_Script_File).Assembly.Location).LocalPath;
                string dir = System.IO.Path.GetDirectoryName(filePath);
                string target_dir = System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, "..\\"));
                if (System.IO.File.Exists(target_dir + "\\" + Executable))
                {             
                    Executable = target_dir + "\\" + Executable;
                }
            }

            string ScriptFile = AutoItScriptFileName.Get(context);
            // Wraps the path in quotes so that a path with spaces stays one argument; a path that
            // already starts with a quote is left as is.
            if (!ScriptFile.StartsWith("\""))
            {
                ScriptFile = "\"" + ScriptFile + "\"";
            }

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = Executable;
            if (OutputDebug.Get(context))
            {
                // The script path must come before the script's own arguments, because AutoIt
                // treats everything after the script as parameters for the script.
                startInfo.Arguments = "/ErrorStdOut /AutoIt3OutputDebug " + ScriptFile + " " + Arguments.Get(context);
            }
            else
            {
                startInfo.Arguments = "/ErrorStdOut " + ScriptFile + " " + Arguments.Get(context);
            }
            startInfo.CreateNoWindow = true;
            // UseShellExecute must be false for the output streams to be redirected.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            try
            {
                string StdOut = string.Empty;

                System.Diagnostics.Process p;

                p = System.Diagnostics.Process.Start(startInfo);
                // Both streams are read asynchronously before waiting, so the child cannot block
                // on a full pipe buffer while this thread waits for it to exit.
                var StdErrTask = p.StandardError.ReadToEndAsync();
                var StdOutTask = p.StandardOutput.ReadToEndAsync();
                // A TimeOut of -1 makes WaitForExit wait indefinitely. A finite timeout that
                // expires kills the process and starts Output with a notice line.
                if (!p.WaitForExit(TimeOut.Get(context)))
                {
                    p.Kill();
                    StdOut = "Timeout reached, process was terminated.";
                    StdOut += Environment.NewLine;
                }
                // Result blocks until each stream reaches end-of-file, which follows exit or kill.
                string StdErr = StdErrTask.Result;
                string StdErrOut = StdOutTask.Result;
                // Any stderr text takes precedence: stdout is then not appended, and Output holds
                // only the timeout notice or an empty string.
                if (!string.IsNullOrEmpty(StdErr))
                {
                    ErrorReturn.Set(context, StdErr);
                    if (!ContinueOnError.Get(context))
                    {
                        // This exception is caught by the handler below, which sets ErrorReturn
                        // again and throws a new exception carrying the same message.
                        throw new Exception(StdErr);
                    }
                }
                else if (!string.IsNullOrEmpty(StdErrOut))
                {
                    StdOut += StdErrOut;
                }
                Output.Set(context, StdOut);

            }
            catch (Exception ex)
            {
                // Also covers failures of Process.Start, such as an interpreter file that cannot
                // be found.
                ErrorReturn.Set(context, ex.Message);
                if (!ContinueOnError.Get(context))
                {
                    throw new Exception(ex.Message);
                }
            }
        }
    }
}
