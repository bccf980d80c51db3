using System;
using System.Activities;
using System.Collections.Generic;
using Xunit;

namespace App_Invoker.AutoIt.Tests
{
    public class Invoke_AutoIt_Script_File_Tests
    {
        [Fact]
        public void EmptyScriptNameIsRefused()
        {
            Exception ex = Assert.Throws<Exception>(() => WorkflowInvoker.Invoke(new Invoke_AutoIt_Script_File { AutoItScriptFileName = " " }));
            Assert.Equal("AutoIt script missed", ex.Message);

            IDictionary<string, object> outputs = WorkflowInvoker.Invoke(new Invoke_AutoIt_Script_File { AutoItScriptFileName = "", ContinueOnError = true });
            Assert.Equal("AutoIt script missed", outputs["ErrorReturn"]);
        }
    }
}
