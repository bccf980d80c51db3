using System;
using System.Activities;
using App_Invoker.AutoIt;

// Does the part of a workflow host: runs the activity on the script named first, with the rest as its arguments.
Invoke_AutoIt_Script_File activity = new Invoke_AutoIt_Script_File();
if (args.Length > 0)
{
    activity.AutoItScriptFileName = args[0];
    // With only a script name the count is zero, so Arguments becomes an empty string.
    activity.Arguments = string.Join(" ", args, 1, args.Length - 1);
}
Console.WriteLine(WorkflowInvoker.Invoke(activity)["Output"]);
