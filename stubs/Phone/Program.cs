// The start: does what the phone does when the app is launched, then runs until standard input
// closes or the user presses Enter.
using System;
using Mimichat;
using Phone;

HeadlessPlatform.Init();
HeadlessPlatform.Launch(new App());
Console.ReadLine();
