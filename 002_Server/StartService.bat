@echo off
rem Run by the server on SYSTEM SHUTDOWN: waits until the service "Brabevex Infinity" has stopped, then starts it.
:wait
sc query "Brabevex Infinity" | find "STOPPED" >nul
if errorlevel 1 (
    timeout /t 1 /nobreak >nul
    goto wait
)
sc start "Brabevex Infinity" >nul
