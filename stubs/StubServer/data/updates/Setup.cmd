@echo off
rem Stand-in installer: records the arguments it was started with.
echo %* > "%TEMP%\stand-in-installer-arguments.txt"
