using System.IO;
using QuaroTia.Lib.Listeners;
using QuaroTia.Lib.Services;

namespace QuaroTia.Tests;

public class SecurityTests
{
    [Fact]
    public void QuarantineListingGivesOneItemPerFile()
    {
        // Each ThreatName line applies to the indented items below it until the next ThreatName.
        const string output = "The following items are quarantined:\r\n\r\n"
            + "ThreatName = Virus:DOS/EICAR_Test_File\r\n"
            + "      file:C:\\Users\\ann\\Downloads\\eicar.com quarantined at 5/19/2022 4:26:31 PM (UTC)\r\n"
            + "      file:C:\\Users\\ann\\My Files\\eicar copy.com quarantined at 5/19/2022 4:27:02 PM (UTC)\r\n"
            + "ThreatName = Trojan:Win32/Wacatac.B!ml\r\n"
            + "      regkey:HKLM\\SOFTWARE\\Bad quarantined at 6/1/2022 9:00:00 AM (UTC)\r\n"
            + "      file:D:\\setup.exe quarantined at 6/1/2022 9:00:00 AM (UTC)\r\n";

        var items = WindowsSecurityService.ParseQuarantineList(output);

        // The regkey entry is dropped; only file items become results, and paths with spaces stay
        // whole.
        Assert.Equal(["C:\\Users\\ann\\Downloads\\eicar.com", "C:\\Users\\ann\\My Files\\eicar copy.com", "D:\\setup.exe"], items.Select(i => i.FilePath));
        Assert.Equal(["Virus:DOS/EICAR_Test_File", "Virus:DOS/EICAR_Test_File", "Trojan:Win32/Wacatac.B!ml"], items.Select(i => i.ThreatName));
        // Ids are distinct per item and the same on a second parse, so they stay stable across
        // refreshes.
        Assert.Equal(3, items.Select(i => i.QuarantineId).Distinct().Count());
        Assert.Equal(items[2].QuarantineId, WindowsSecurityService.ParseQuarantineList(output)[2].QuarantineId);
    }

    [Fact]
    public void ScanExitCodeTwoIsAThreatAndOthersAreFailures()
    {
        Assert.False(WindowsSecurityService.ReadScanExitCode(0).HasThreat);
        Assert.True(WindowsSecurityService.ReadScanExitCode(2).HasThreat);
        // 0x80508023 is above int.MaxValue, so it is cast unchecked to a negative int as an exit
        // code holds it.
        Assert.Throws<InvalidOperationException>(() => WindowsSecurityService.ReadScanExitCode(unchecked((int)0x80508023)));
    }

    [Fact]
    public void OnlyNewReadyRemovableDrivesAreReported()
    {
        var listener = new RemovableDriveListener();
        var c = new RemovableDriveListener.DriveEntry("C:\\", DriveType.Fixed, true, "System");
        var e = new RemovableDriveListener.DriveEntry("E:\\", DriveType.Removable, true, "KINGSTON");

        // Drives present at the first update form a baseline and are not reported.
        Assert.Empty(listener.Update([c, e]));
        Assert.Empty(listener.Update([c, e]));

        var f = new RemovableDriveListener.DriveEntry("F:\\", DriveType.Removable, true, "USB");
        var g = new RemovableDriveListener.DriveEntry("G:\\", DriveType.Removable, false, "");
        var z = new RemovableDriveListener.DriveEntry("Z:\\", DriveType.Network, true, "share");
        // Of the new drives, only the ready removable one is reported; not-ready and network
        // drives are not.
        Assert.Equal([f], listener.Update([c, e, f, g, z]));
    }

    [Fact]
    public void ADriveThatComesBackOrBecomesReadyIsNewAgain()
    {
        var listener = new RemovableDriveListener();
        var empty = new RemovableDriveListener.DriveEntry("E:\\", DriveType.Removable, false, "");
        var card = new RemovableDriveListener.DriveEntry("E:\\", DriveType.Removable, true, "SD");

        // A not-ready drive counts as unseen, so it is reported once ready; a drive missing from
        // an update is forgotten.
        listener.Update([empty]);
        Assert.Equal([card], listener.Update([card]));
        listener.Update([]);
        Assert.Equal([card], listener.Update([card]));
    }
}
