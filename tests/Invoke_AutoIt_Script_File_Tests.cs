/*
 * These tests run the activity through WorkflowInvoker.Invoke and check its named outputs or the
 * exception it throws. Scripts are written to a temp file first, and that file's path becomes
 * AutoItScriptFileName. Each failure is checked both ways: without ContinueOnError, Invoke throws
 * an Exception carrying the message; with ContinueOnError, the same text appears in the
 * ErrorReturn output.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace App_Invoker.AutoIt.Tests
{
    public class Invoke_AutoIt_Script_File_Tests
    {
        /// <summary>
        /// GetTempFileName creates a new empty file with its own extension, and the script text
        /// then overwrites it.
        /// </summary>
        private static IDictionary<string, object> Run(string script, Invoke_AutoIt_Script_File activity)
        {
            string scriptFile = Path.GetTempFileName();
            File.WriteAllText(scriptFile, script);
            activity.AutoItScriptFileName = scriptFile;
            return WorkflowInvoker.Invoke(activity);
        }

        [Fact]
        public void EmptyScriptNameIsRefused()
        {
            // A name made only of a space is expected to be refused just like the empty name
            // below.
            Exception ex = Assert.Throws<Exception>(() => WorkflowInvoker.Invoke(new Invoke_AutoIt_Script_File { AutoItScriptFileName = " " }));
            Assert.Equal("AutoIt script missed", ex.Message);

            IDictionary<string, object> outputs = WorkflowInvoker.Invoke(new Invoke_AutoIt_Script_File { AutoItScriptFileName = "", ContinueOnError = true });
            Assert.Equal("AutoIt script missed", outputs["ErrorReturn"]);
        }

        [Fact]
        public void OutputHoldsWhatTheScriptWritesWithItsArguments()
        {
            IDictionary<string, object> outputs = Run("ConsoleWrite(@AutoItX64 & \" \" & $CmdLineRaw)", new Invoke_AutoIt_Script_File { Arguments = "one two" });
            // @AutoItX64 gives 1 under the 64-bit interpreter, and $CmdLineRaw is expected to
            // carry /ErrorStdOut and the script path ahead of the given arguments. So with "one
            // two" the output reads as "1 /ErrorStdOut /path/to/script one two".
            Assert.Matches(@"^1 /ErrorStdOut /\S+ one two$", (string)outputs["Output"]);
        }

        [Fact]
        public void ErrorOutputFaultsTheWorkflowUnlessContinueOnError()
        {
            Exception ex = Assert.Throws<Exception>(() => Run("ConsoleWriteError(\"bad\")", new Invoke_AutoIt_Script_File()));
            Assert.Equal("bad", ex.Message);

            IDictionary<string, object> outputs = Run("ConsoleWriteError(\"bad\")", new Invoke_AutoIt_Script_File { ContinueOnError = true });
            Assert.Equal("bad", outputs["ErrorReturn"]);
        }

        [Fact]
        public void ScriptPastTimeOutIsEnded()
        {
            IDictionary<string, object> outputs = Run("ConsoleWrite(\"before\")\nSleep(10000)\nConsoleWrite(\"after\")", new Invoke_AutoIt_Script_File { TimeOut = 500 });
            // The Sleep of 10000 ms outlasts a TimeOut of 500, so the output is expected to be the
            // timeout notice, a newline, and only the text written before the process was ended,
            // never "after".
            Assert.Equal("Timeout reached, process was terminated." + Environment.NewLine + "before", outputs["Output"]);
        }

        [Fact]
        public void X64FalseRunsAutoIt3AndOutputDebugIsPassedOn()
        {
            IDictionary<string, object> outputs = Run("ConsoleWrite(@AutoItX64 & \" \" & $CmdLineRaw)", new Invoke_AutoIt_Script_File { x64 = false, OutputDebug = true });
            // The value 0 marks the 32-bit interpreter, and /AutoIt3OutputDebug is expected right
            // after /ErrorStdOut.
            Assert.StartsWith("0 /ErrorStdOut /AutoIt3OutputDebug ", (string)outputs["Output"]);
        }

        [Fact]
        public void StartThatFailsIsReported()
        {
            IDictionary<string, object> outputs = Run("", new Invoke_AutoIt_Script_File { AutoItPath = "nowhere", ContinueOnError = true });
            // With x64 left at its default, the reported start failure is expected to name
            // AutoIt3_x64.exe under the given AutoItPath.
            Assert.Contains("nowhere\\AutoIt3_x64.exe", (string)outputs["ErrorReturn"]);
        }
    }
}
