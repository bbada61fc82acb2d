/*
 * Installs, removes, stops and disables Windows services by running the sc command-line tool as a
 * hidden child process and logging its output and exit code to the console. Most public methods go
 * through ServiceControlExec, which runs one sc command against one service name and returns true
 * for a zero exit code. InstallService instead chains the create, description, failure and start
 * calls itself. ReinstallService has to finish the uninstall before the create, so it polls the
 * service list between the two steps.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Diagnostics;


namespace Infinity.Server;

public static class ServiceControl
{
    /// <summary>
    /// Name passed to every sc call for the current service; it contains a space, so every command
    /// line quotes it.
    /// </summary>
    public const string serviceName = "Brabevex Infinity";
    public const string serviceNameOld1 = "Infinity";
    /// <summary>
    /// "Infinity" is also serviceNameOld1, so UninstallService and UninstallOldVersions both act on
    /// that name.
    /// </summary>
    public static readonly string[] serviceNameOldVersions = ["Infinity.Agent", "Infinity.Host", "Infinity"];


    /// <summary>
    /// Uninstall results are ignored, so install is still attempted after a failed stop or delete,
    /// once the current name has left the service list or the wait has run out.
    /// </summary>
    public static void ReinstallService()
    {
        UninstallService();
        WaitForServiceRemoval(serviceName);
        InstallService();
    }

    /// <summary>
    /// Checks every 500 ms for at most 120 rounds, so it gives up after about 60 seconds even if
    /// the service is still listed. On Linux IsServiceInstalled is false and it returns at once.
    /// Callers are not told whether removal happened.
    /// </summary>
    private static void WaitForServiceRemoval(string name)
    {
        for (int i = 0; i < 120 && IsServiceInstalled(name); i++)
        {
            System.Threading.Thread.Sleep(500);
        }
    }

    public static void InstallService()
    {
        // Registers the running executable itself as the service binary; both null-conditionals
        // leave exePath null if no main module is available.
        string exePath = Process.GetCurrentProcess()?.MainModule?.FileName;
        string description = "Brabevex Infinity Dashboard";

        // sc needs a space after each option's equals sign, as in binPath= and start=. The path is
        // wrapped in escaped inner quotes so that a path with spaces reaches sc as one value.
        ProcessStartInfo psi = new ProcessStartInfo
        {
            FileName = "sc",
            WindowStyle = ProcessWindowStyle.Hidden,
            Arguments = $"create \"{serviceName}\" binPath= \"\\\"{exePath}\\\"\" start= auto",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

        // Each step runs only if the previous sc call exited with 0, so a failure ends the chain
        // at that step. The same psi is reused, with new Arguments for each step. Exceptions are
        // printed and swallowed, and the method returns nothing, so callers cannot tell whether it
        // worked.
        try
        {
            using (Process process = new Process { StartInfo = psi })
            {
                Console.WriteLine($"Creating service '{serviceName}' at path '{exePath}'.");
                process.Start();
                // Both streams are drained before WaitForExit, and ExitCode is read only after
                // that wait.
                string output = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrEmpty(output))
                {
                    Console.WriteLine(output);
                }
                string error = process.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(error))
                {
                    Console.WriteLine(error);
                }
                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    Console.WriteLine("Service installed successfully.");
                    psi.Arguments = $"description \"{serviceName}\" \"{description}\"";

                    using (Process descProcess = new Process { StartInfo = psi })
                    {
                        Console.WriteLine($"Setting description for '{serviceName}'.");
                        descProcess.Start();
                        output = descProcess.StandardOutput.ReadToEnd();
                        if (!string.IsNullOrEmpty(output))
                        {
                            Console.WriteLine(output);
                        }
                        error = descProcess.StandardError.ReadToEnd();
                        if (!string.IsNullOrEmpty(error))
                        {
                            Console.WriteLine(error);
                        }
                        descProcess.WaitForExit();

                        if (descProcess.ExitCode == 0)
                        {
                            Console.WriteLine("Service description set successfully.");
                            // sc resets the failure count after 60 seconds without failures and
                            // restarts the service 5000 ms after a failure.
                            psi.Arguments = $"failure \"{serviceName}\" reset= 60 actions= restart/5000";

                            using (Process failureProcess = new Process { StartInfo = psi })
                            {
                                Console.WriteLine($"Setting recovery options for '{serviceName}'.");
                                failureProcess.Start();
                                output = failureProcess.StandardOutput.ReadToEnd();
                                if (!string.IsNullOrEmpty(output))
                                {
                                    Console.WriteLine(output);
                                }
                                error = failureProcess.StandardError.ReadToEnd();
                                if (!string.IsNullOrEmpty(error))
                                {
                                    Console.WriteLine(error);
                                }
                                failureProcess.WaitForExit();

                                if (failureProcess.ExitCode == 0)
                                {
                                    Console.WriteLine("Service recovery options set successfully.");
                                    // A failed start is only logged; the service stays installed
                                    // and configured.
                                    psi.Arguments = $"start \"{serviceName}\"";

                                    using (Process startProcess = new Process { StartInfo = psi })
                                    {
                                        Console.WriteLine($"Starting '{serviceName}'.");
                                        startProcess.Start();
                                        output = startProcess.StandardOutput.ReadToEnd();
                                        if (!string.IsNullOrEmpty(output))
                                        {
                                            Console.WriteLine(output);
                                        }
                                        error = startProcess.StandardError.ReadToEnd();
                                        if (!string.IsNullOrEmpty(error))
                                        {
                                            Console.WriteLine(error);
                                        }
                                        startProcess.WaitForExit();

                                        if (startProcess.ExitCode == 0)
                                        {
                                            Console.WriteLine("Service started successfully.");
                                        }
                                        else
                                        {
                                            Console.WriteLine($"Starting service failed with exit code: {startProcess.ExitCode}.");
                                        }
                                    }
                                }
                                else
                                {
                                    Console.WriteLine($"Setting service recovery options failed with exit code: {failureProcess.ExitCode}.");
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine($"Setting service description failed with exit code: {descProcess.ExitCode}.");
                        }
                    }
                }
                else
                {
                    Console.WriteLine($"Service installation failed with exit code: {process.ExitCode}.");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Failed to install service: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns false as soon as one running old service fails to stop, and later names are left
    /// unchecked. Names that are not installed or not running are skipped, so true can mean nothing
    /// was done.
    /// </summary>
    public static bool EnsureOnlyVersion()
    {
        foreach (var s in serviceNameOldVersions)
        {
            if (IsServiceInstalled(s) && IsServiceRunning(s))
            {
                if (!ServiceStop(s))
                {
                    return false;
                }
            }
        }
        return true;
    }

    private static bool IsServiceInstalled(string serviceName)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return false;
        }
        else
        {
            return ServiceController.GetServices().Any(s => s.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
        }
    }

    private static bool IsServiceRunning(string serviceName)
    {
        bool isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        if (isLinux)
        {
            return false;
        }
        else
        {
            // Reads the status once and then disposes the controller; EnsureOnlyVersion checks
            // IsServiceInstalled before calling this.
            using (ServiceController serviceController = new ServiceController(serviceName))
            {
                return serviceController.Status == ServiceControllerStatus.Running;
            }
        }
    }


    /// <summary>
    /// All four sc calls run regardless of earlier failures, because each result is stored before
    /// they are combined. The result is true only if all four exited with 0, so, for example, a
    /// name that isn't installed makes it false even when the rest worked.
    /// </summary>
    public static bool UninstallService()
    {
        bool newServiceStop = ServiceStop(serviceName);
        bool newServiceDel = ServiceDelete(serviceName);

        bool oldServiceStop = ServiceStop(serviceNameOld1);
        bool oldServiceDel = ServiceDelete(serviceNameOld1);

        return newServiceStop && newServiceDel && oldServiceStop && oldServiceDel;
    }

    public static bool DisableOldVersions()
    {
        var result = true;
        foreach (var s in serviceNameOldVersions)
        {
            // &= does not short-circuit, so every old name is stopped and disabled even after an
            // earlier call failed. The result is false if any call failed.
            result &= ServiceStop(s);
            result &= ServiceDisable(s);
        }
        return result;
    }

    public static bool UninstallOldVersions()
    {
        var result = true;
        foreach (var s in serviceNameOldVersions)
        {
            // As in DisableOldVersions, every name is attempted and any single failure makes the
            // result false.
            result &= ServiceStop(s);
            result &= ServiceDelete(s);
        }
        return result;
    }

    public static bool ServiceDisable(string serviceName)
    {
        return ServiceControlExec(serviceName, "config", "start= disabled");
    }

    public static bool ServiceStop(string serviceName)
    {
        return ServiceControlExec(serviceName, "stop");
    }

    public static bool ServiceDelete(string serviceName)
    {
        return ServiceControlExec(serviceName, "delete");
    }

    /// <summary>
    /// Arguments are the command, then the quoted name, then any extra text;
    /// ServiceDisable("Infinity") gives config "Infinity" start= disabled. Returns true only for
    /// exit code 0. A nonzero code, or any exception while starting or reading sc, gives false
    /// after logging.
    /// </summary>
    static bool ServiceControlExec(string serviceName, string scCommand, string scArgs = null)
    {
        ProcessStartInfo psi = new ProcessStartInfo
        {
            FileName = "sc",
            WindowStyle = ProcessWindowStyle.Hidden,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Arguments = scCommand + " \"" + serviceName + "\"" + ((scArgs != null) ? " " + scArgs : ""),
        };

        try
        {
            using (Process process = new Process { StartInfo = psi })
            {
                Console.WriteLine($"ServiceControl {psi.Arguments + "'."}");
                process.Start();
                string output = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrEmpty(output))
                {
                    Console.WriteLine(output);
                }
                string error = process.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(error))
                {
                    Console.WriteLine(error);
                }
                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    Console.WriteLine($"ServiceControl {psi.Arguments} completed successfully.");
                    return true;
                }
                else
                {
                    Console.WriteLine($"ServiceControl {psi.Arguments} failed with exit code: {process.ExitCode}.");
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ServiceControl {psi.Arguments} failed: " + ex.Message);
            return false;
        }
    }
}
