/*
 * Runs RegCheck's entry point in process against the tests' registry, first with no Media Center
 * key and then with an Ident value. The 32-bit copy must appear only in the second case.
 */
using Microsoft.Win32;
using Xunit;

/// <summary>RegCheck on the tests' own registry (MONO_REGISTRY_PATH, test.runsettings).</summary>
public class RegCheckTests
{
    private const string Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center";
    private const string Key32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Media Center";

    private static void RunRegCheck()
    {
        typeof(RegCheck.RegistryAdapter).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
    }

    [Fact]
    public void TheVersionIsCopiedToThe32BitKeyOnlyWhenPresent()
    {
        // Clearing SOFTWARE first stops keys left by earlier runs from making the first check
        // pass.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE", false);

        RunRegCheck();
        Assert.Null(Registry.LocalMachine.OpenSubKey(Key32));

        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            key.SetValue("Ident", "5.0");
        RunRegCheck();
        Assert.Equal("5.0", Registry.LocalMachine.OpenSubKey(Key32).GetValue("Ident"));

        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE", false);
    }
}
