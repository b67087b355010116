/*
 * Runs the built IPConsole.dll through dotnet in a fresh temporary directory and expects exit code
 * 0. One test first starts a stub serial device there, waits for its COM1 file, and compares the
 * device's output with ten host address lines.
 */
using System.Diagnostics;
using System.Net;
using Xunit;

public class ProgramTests
{
    static Process Start(string file, string args, string dir) =>
        Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = dir, RedirectStandardOutput = true })!;

    static Process StartProgram(string dir) =>
        Start("dotnet", Path.Combine(AppContext.BaseDirectory, "IPConsole.dll"), dir);

    [Fact]
    public async Task AnnouncesHostAddressesBackwardsOnCom1()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs/serial-device"))) root = Path.GetDirectoryName(root)!;
        var device = Start(Path.Combine(root, "stubs/serial-device"), "", dir);
        Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(dir, "COM1")), 10000));
        var received = device.StandardOutput.ReadToEndAsync();
        var program = StartProgram(dir);
        Assert.True(program.WaitForExit(60000) && device.WaitForExit(5000));
        Assert.Equal(0, program.ExitCode);
        var list = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
        // Indexes run backwards from the last address and wrap around: with 3 addresses, i = 1, 2,
        // 3, 4 give 29 % 3 = 2, then 1, 0, 2.
        var expected = Enumerable.Range(1, 10).Select(i => "\r\n IPAddress = " + list[(list.Length * 10 - i) % list.Length] + "\r\n\n");
        Assert.Equal(string.Concat(expected), await received);
    }

    [Fact]
    public void StopsAfterFirstRoundWhenPortCannotOpen()
    {
        // No stub runs in this directory, so no COM1 file exists there.
        var program = StartProgram(Directory.CreateTempSubdirectory().FullName);
        Assert.True(program.WaitForExit(6000));
        Assert.Equal(0, program.ExitCode);
    }
}
