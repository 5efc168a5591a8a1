using System.Collections.Generic;
using System.IO;
using System.Linq;
using Business;
using RenvoVel;
using Xunit;

namespace LORRILIA.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Three logical disks (E: has DriveType 2), two physical drives, one partition, three
        /// volumes and one partition-to-disk link. Each lookup below is checked against these
        /// records.
        /// </summary>
        const string Wmi = @"<wmi><namespace name='root\cimv2'>
  <instance class='Win32_LogicalDisk'><p name='DeviceID'>C:</p><p name='DriveType' type='uint32'>3</p><p name='Size' type='uint64'>1000</p><p name='FreeSpace' type='uint64'>400</p></instance>
  <instance class='Win32_LogicalDisk'><p name='DeviceID'>D:</p><p name='DriveType' type='uint32'>3</p><p name='Size' type='uint64'>2000</p><p name='FreeSpace' type='uint64'>1500</p></instance>
  <instance class='Win32_LogicalDisk'><p name='DeviceID'>E:</p><p name='DriveType' type='uint32'>2</p><p name='Size' type='uint64'>9000</p><p name='FreeSpace' type='uint64'>8000</p></instance>
  <instance class='Win32_DiskDrive'><p name='Index' type='uint32'>0</p><p name='Caption'>SAMSUNG SSD</p><p name='DeviceID'>\\.\PHYSICALDRIVE0</p></instance>
  <instance class='Win32_DiskDrive'><p name='Index' type='uint32'>1</p><p name='Caption'>USB Disk</p><p name='DeviceID'>\\.\PHYSICALDRIVE1</p></instance>
  <instance class='Win32_DiskPartition'><p name='DeviceID'>Disk #0, Partition #1</p><p name='DiskIndex' type='uint32'>0</p><p name='Size' type='uint64'>1000</p></instance>
  <instance class='Win32_Volume'><p name='DeviceID'>\\?\Volume{a1}\</p><p name='Caption'>\\?\Volume{a1}\</p><p name='SystemVolume' type='boolean'>true</p></instance>
  <instance class='Win32_Volume'><p name='DeviceID'>\\?\Volume{c1}\</p><p name='Caption'>C:\</p><p name='SystemVolume' type='boolean'>false</p><method name='DefragAnalysis'><p name='DefragRecommended' type='boolean'>false</p></method></instance>
  <instance class='Win32_Volume'><p name='DeviceID'>\\?\Volume{e1}\</p><p name='Caption'>E:\</p><p name='SystemVolume' type='boolean'>false</p><method name='DefragAnalysis'><p name='DefragRecommended' type='boolean'>true</p></method></instance>
  <instance class='Win32_LogicalDiskToPartition'><p name='Antecedent'>\\PC\root\cimv2:Win32_DiskPartition.DeviceID=""Disk #0, Partition #1""</p><p name='Dependent'>\\PC\root\cimv2:Win32_LogicalDisk.DeviceID=""C:""</p></instance>
</namespace></wmi>";

        [Fact]
        public void HardDriveCallsReadDisksPartitionsAndVolumes()
        {
            // The module text gives a single disk with index 0, so only the WMI drive with Index 0
            // gets a UID. The USB drive gets an empty one.
            var host = DiagTests.InstallLorrilia("module Storage\r\ndevice nvme0|SSD\r\ndisk 0|nvme0-S4EUNX0M\r\n");
            File.WriteAllText(Path.Combine(host, "wmi.xml"), Wmi);

            // Só os discos locais (DriveType 3) contam
            var used = Assert.Single(WMIController.GetTotalUsedSpace());
            // Only C: and D: count. Total is 1000 + 2000 = 3000, and used is (1000 - 400) + (2000
            // - 1500) = 600 + 500 = 1100.
            Assert.Equal(new[] { "3000", "1100" }, new[] { used["TotalSpace"], used["TotalUsedSpace"] });
            // O controller junta os discos do WMI com os da CLI de diagnóstico (GetDiskDrives_Diag)
            var disks = WMIController.GetDiskDrives();
            Assert.Equal(new[] { "nvme0-S4EUNX0M", "" }, disks.Select(d => d["UID"]));
            // Partition and link come out of the CIM paths. The quoted DeviceID after the equals
            // sign becomes Partition and LogicalDisk.
            Assert.Equal("Disk #0, Partition #1", Assert.Single(WMIController.GetDiskPartitions())["DeviceID"]);
            var link = Assert.Single(WMIController.GetLogicalDiskToPartitions());
            Assert.Equal(new[] { "Disk #0, Partition #1", "C:" }, new[] { link["Partition"], link["LogicalDisk"] });
            // A lettered caption gives the letter without the trailing backslash, whatever the
            // volume id is.
            Assert.Equal("C:", HardDriveBusiness.GetDeviceID(@"C:\", @"\\?\Volume{3f2a}\"));
            // O volume de sistema sem letra fica com o DeviceID; DefragAnalyzeVolumes dá os outros que não pedem desfragmentação
            Assert.Equal(@"\\?\Volume{a1}\", Assert.Single(WMIController.GetSystemVolumes())["DeviceID"]);
            // E: recommends defragmentation and a1 is the system volume, so c1 is the only volume
            // left.
            Assert.Equal(@"\\?\Volume{c1}\", Assert.Single(WMIMethodsController.DefragAnalyzeVolumes())["DeviceID"]);
            // GetLogicalDisks keeps all three disks, including the removable E:.
            Assert.Equal(3, WMIController.GetLogicalDisks().Count);
            // E: has 8000 free but is left out. Among local disks, D: with 1500 beats C: with 400.
            Assert.Equal("D:", Assert.Single(WMIController.GetLogicalMoreFreeSpace())["DeviceID"]);

            // Sem a classe no WMI: o ERRO do próprio código
            File.WriteAllText(Path.Combine(Host.Fresh(), "wmi.xml"), "<wmi/>");
            // With an empty WMI document the call still returns one record, keyed ERRO, instead of
            // throwing.
            Assert.Contains("ERRO", Assert.Single(WMIController.GetTotalUsedSpace()).Keys);
        }
    }
}

