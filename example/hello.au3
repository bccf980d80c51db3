ConsoleWrite("Hello from AutoIt, called with: " & $CmdLineRaw)
