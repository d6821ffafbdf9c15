using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using ProjectorCommon;
using ProjectorStandIn;
using WarpMapMaker2;
using Projector = ProjectorStandIn.Projector;
using Xunit;

namespace ProjectorWarpingTool.Tests
{
    /// <summary>One projector stand-in on 127.0.0.1 (command ports 9720 and 23, TFTP 69) for every test.</summary>
    public class ProjectorFixture
    {
        /// <summary>
        /// Created once for the collection, because a second listener on ports 69, 9720 or 23 of
        /// the same address would fail to bind.
        /// </summary>
        public readonly Projector Projector = new Projector("127.0.0.1", 69, 9720, 23);

        public ProjectorFixture()
        {
            // Start zeroes the last-send kinds of stores 1..3 and begins accepting commands and
            // TFTP requests.
            Projector.Start();
        }
    }

    [CollectionDefinition("projector")]
    public class ProjectorCollection : ICollectionFixture<ProjectorFixture> { }

    [Collection("projector")]
    public class ProjectorLinkTests
    {
        private const string IP = "127.0.0.1";
        private readonly Projector projector;
        // Where the program writes the files to send, and reads the ones it loads.
        private static readonly string tmp = Path.GetDirectoryName(Path.GetTempPath()) + "\\";

        public ProjectorLinkTests(ProjectorFixture fixture)
        {
            projector = fixture.Projector;
            projector.Power = 1;
            projector.ResolutionClass = 4;
            projector.Write(Projector.FTP_MODE, 0);
            projector.Write(Projector.PREVIEW, 0);
        }

        /// <summary>As MainWindow's ftp_DoWork sets it up for a 1920x1200 projector.</summary>
        private static PJFtp NewFtp()
        {
            return new PJFtp { currentResolution = 4 };
        }

        private static object Run(Func<DoWorkEventArgs, bool> job)
        {
            // The job's bool return is ignored; the value under test is what the job stores in
            // e.Result.
            var args = new DoWorkEventArgs(null);
            job(args);
            return args.Result;
        }

        [Fact]
        public void WarpMapSavedToStore2LoadsBackTheSameBytes()
        {
            // 1300 bytes take three TFTP blocks of 512, 512 and 276, so the upload crosses block
            // boundaries and ends on a short block.
            byte[] world = { 1, 2, 3, 4, 5 }, reverse = new byte[1300];
            new Random(1).NextBytes(reverse);
            File.WriteAllBytes(tmp + "forwardmap.tmp", world);
            File.WriteAllBytes(tmp + "reversemap.tmp", reverse);
            PJFtp ftp = NewFtp();

            Assert.Equal(WarpMapSendResult.Success, Run(e => ftp.WarpMap_Save(null, e, IP, 2)));
            Assert.Equal(reverse, projector.File("warp2/reversemap.tmp"));
            Assert.Equal(1, projector.Read(Projector.LAST_SEND_MAP1 + 1));
            Assert.Equal(0, projector.Read(Projector.WARP_TRANSFER_MODE));

            // Deleting the local forward map makes the load recreate it from the projector; store
            // 3 has had nothing sent, so its load is refused.
            File.Delete(tmp + "forwardmap.tmp");
            Assert.Equal(WarpMapLoadResult.Success, Run(e => ftp.WarpMap_Load(null, e, IP, 2)));
            Assert.Equal(world, File.ReadAllBytes(tmp + "forwardmap.tmp"));
            Assert.Equal(WarpMapLoadResult.LastSendMap_None, Run(e => ftp.WarpMap_Load(null, e, IP, 3)));
        }

        [Fact]
        public void DeltaModelSendsAndLoadsItsWarpMapOverTftp()
        {
            // 1024 bytes are exactly two full blocks, so the load has to finish on an empty third
            // data block.
            byte[] world = new byte[1024], reverse = { 9, 8, 7 };
            new Random(2).NextBytes(world);
            File.WriteAllBytes(tmp + "forwardmap.tmp", world);
            File.WriteAllBytes(tmp + "reversemap.tmp", reverse);
            PJFtp ftp = NewFtp();
            ftp.bDeltaModelFlag = true;
            ftp.ServiceIP = "0.0.0.0";
            Assert.Equal(WarpMapSendResult.IPAddress_Invalid, Run(e => ftp.WarpMap_Save(null, e, IP, 1)));

            ftp.ServiceIP = IP;
            Assert.Equal(WarpMapSendResult.Success, Run(e => ftp.WarpMap_Save(null, e, IP, 1)));
            Assert.Equal(reverse, projector.File("store1/reversemap.twf"));
            Assert.Equal(0, projector.Read(Projector.FTP_MODE));

            File.Delete(tmp + "forwardmap.tmp");
            Assert.Equal(WarpMapLoadResult.Success, Run(e => ftp.WarpMap_Load(null, e, IP, 1)));
            Assert.Equal(world, File.ReadAllBytes(tmp + "forwardmap.tmp"));
        }

        [Fact]
        public void BlendMapSavedDuringPreviewLoadsBack()
        {
            // The contents are placeholders; only each file's round trip is checked.
            File.WriteAllText(tmp + "blending.tmp", "blend");
            File.WriteAllText(tmp + "Geo-forward0.txt", "forward");
            File.WriteAllText(tmp + "Geo-intensity0.txt", "intensity");
            // In preview mode every request goes through the program's open PJCommand.
            var pjCommand = new PJCommand(IP, 9720);
            Assert.True(pjCommand.OpenSocket());
            PJFtp ftp = NewFtp();
            ftp.bPreviewMode = true;
            ftp.pjCmd = pjCommand;

            Assert.Equal(WarpMapSendResult.Success, Run(e => ftp.BlendMap_Save(null, e, IP, 1)));
            // LAST_SEND_MAP1 holds store 1's kind, and 2 marks a blend map.
            Assert.Equal(2, projector.Read(Projector.LAST_SEND_MAP1));
            Assert.Equal(0, projector.Read(Projector.BLEND_TRANSFER_MODE));
            pjCommand.CloseSocket();

            // The Geo files are deleted so that a fresh PJFtp, not in preview, has to write them
            // back from the projector.
            File.Delete(tmp + "Geo-forward0.txt");
            File.Delete(tmp + "Geo-intensity0.txt");
            Assert.Equal(WarpMapLoadResult.Success, Run(e => NewFtp().BlendMap_Load(null, e, IP, 1)));
            Assert.Equal("forward", File.ReadAllText(tmp + "Geo-forward0.txt"));
            Assert.Equal("intensity", File.ReadAllText(tmp + "Geo-intensity0.txt"));
            // A warp load of a store that holds a blend map is refused.
            Assert.Equal(WarpMapLoadResult.LastSendMap_Blending, Run(e => NewFtp().WarpMap_Load(null, e, IP, 1)));
        }

        [Fact]
        public void BlendLoadOfAStoreNothingWasSentToGivesTheGridCoveringTheWholeImage()
        {
            // Deleting first makes the asserts read what this load wrote, not files left by the
            // blend test.
            File.Delete(tmp + "Geo-forward0.txt");
            File.Delete(tmp + "Geo-intensity0.txt");
            Assert.Equal(WarpMapLoadResult.Success, Run(e => NewFtp().BlendMap_Load(null, e, IP, 3)));

            // As ShowLoadGeoForward reads it: rows, columns, the resolution, nodes from line 12.
            string[] forward = File.ReadAllLines(tmp + "Geo-forward0.txt");
            // Rows are 64 * 1200 / 1920 + 1 = 41 and columns 65; five header lines and six empty
            // ones put the first node at index 11, node 4 of row 0 at 4 * 1920 / 64 = 120, and the
            // last node at 1920, 1200.
            Assert.Equal(new[] { "GeoForward", "41", "65", "1920", "1200" }, forward.Take(5));
            Assert.Equal(11 + 65 * 41, forward.Length);
            Assert.Equal("0\t0", forward[11]);
            Assert.Equal("120\t0", forward[11 + 4]);
            Assert.Equal("1920\t1200", forward[forward.Length - 1]);
            string[] intensity = File.ReadAllLines(tmp + "Geo-intensity0.txt");
            // Three header lines come first, then 65 * 41 = 2665 full intensities of 255.
            Assert.Equal(3 + 65 * 41, intensity.Length);
            Assert.All(intensity.Skip(3), line => Assert.Equal("255", line));
        }

        [Fact]
        public void PreviewOnThenOffRestoresTheWarpingMode()
        {
            // Warping mode 2 is what preview off should bring back after preview on forces 0;
            // geometric mode starts at 0 so that its change to 4 shows.
            projector.Write(Projector.WARPING_MODE, 2);
            projector.Write(Projector.GEOMETRIC_MODE, 0);
            var pjCommand = new PJCommand(IP, 9720);
            Assert.True(pjCommand.OpenSocket());
            PJFtp ftp = NewFtp();
            ftp.bPreviewMode = true;
            ftp.pjCmd = pjCommand;

            Assert.Equal(WarpMapPreviewResult.Success, Run(e => ftp.WarpMap_Preview_On(null, e, IP)));
            Assert.Equal(0, projector.Read(Projector.WARPING_MODE));
            Assert.Equal(4, projector.Read(Projector.GEOMETRIC_MODE));
            Assert.Equal(1, projector.Read(Projector.PREVIEW));

            Run(e => ftp.WarpMap_Preview_Off(null, e, IP, "0"));
            Assert.Equal(0, projector.Read(Projector.PREVIEW));
            Assert.Equal(2, projector.Read(Projector.WARPING_MODE));
            pjCommand.CloseSocket();
        }

        [Fact]
        public void SelectingAWarpMapSetsTheWarpingAndGeometricMode()
        {
            projector.Write(Projector.GEOMETRIC_MODE, 0);
            // Selecting store 3 should write 3 to the warping mode and 4 to the geometric mode;
            // store 0 should give the plain Success code.
            Assert.Equal(WarpMapSelectResult.Success2, Run(e => NewFtp().WarpMap_Select(null, e, IP, 3)));
            Assert.Equal(3, projector.Read(Projector.WARPING_MODE));
            Assert.Equal(4, projector.Read(Projector.GEOMETRIC_MODE));
            Assert.Equal(WarpMapSelectResult.Success, Run(e => NewFtp().WarpMap_Select(null, e, IP, 0)));
        }

        [Fact]
        public void PJCommandGetsAndSetsARegister()
        {
            var pjCommand = new PJCommand(IP, 9720);
            Assert.True(pjCommand.OpenSocket());
            Assert.Equal(eOperationResultType.Success, pjCommand.OperationSet(eOperationId.BlendingMode, 2));
            ushort value = 0;
            Assert.Equal(eOperationResultType.Success, pjCommand.OperationGet(eOperationId.BlendingMode, ref value));
            Assert.Equal(2, value);
            Assert.Equal(eOperationResultType.Success, pjCommand.OperationGet(eOperationId.ModelInfo, ref value));
            // Model info carries the resolution class in bits 15..11: 4 << 11 = 8192.
            Assert.Equal(4 << 11, value);
            // A refused Set (power off) is an error.
            projector.Power = 0;
            Assert.Equal(eOperationResultType.Error, pjCommand.OperationSet(eOperationId.BlendingMode, 1));
            // Power stays 0 after this test until the next test's constructor sets it back to 1.
            pjCommand.CloseSocket();
        }

        [Fact]
        public void AProjectorThatIsOffOrOfAnotherResolutionIsRefused()
        {
            File.WriteAllBytes(tmp + "forwardmap.tmp", new byte[] { 1 });
            File.WriteAllBytes(tmp + "reversemap.tmp", new byte[] { 2 });
            // With power off, save and select are both expected to report PowerStatus_NotOn.
            projector.Power = 0;
            Assert.Equal(WarpMapSendResult.PowerStatus_NotOn, Run(e => NewFtp().WarpMap_Save(null, e, IP, 1)));
            Assert.Equal(WarpMapSelectResult.PowerStatus_NotOn, Run(e => NewFtp().WarpMap_Select(null, e, IP, 1)));
            projector.Power = 1;
            // Class 5 differs from the PJFtp's currentResolution of 4, so save and load should
            // both report Resolution_Unmatch; the next constructor resets the class.
            projector.ResolutionClass = 5;
            Assert.Equal(WarpMapSendResult.Resolution_Unmatch, Run(e => NewFtp().WarpMap_Save(null, e, IP, 1)));
            Assert.Equal(WarpMapLoadResult.Resolution_Unmatch, Run(e => NewFtp().WarpMap_Load(null, e, IP, 1)));
        }

        [Fact]
        public void SearchListsTheProjectorOnThisMachinesNetworkWithItsModel()
        {
            var discovery = new PJDiscovery();
            Assert.True(discovery.init());
            Assert.True(discovery.start(null, new DoWorkEventArgs(null)));
            Assert.Equal(1, discovery.getPjtNum());
            Assert.Equal(IP, discovery.getPjtInfo(0).getIPAddr());
            Assert.Equal("0x8051", discovery.getPjtInfo(0).getModelName());
        }

        [Fact]
        public void DiscoveryFindsTheProjectorAndReadsItsModelInfo()
        {
            var discovery = new PJDiscovery();
            Assert.True(discovery.init());
            discovery.startWithIPAddr(null, new DoWorkEventArgs(null), IP, "");
            Assert.Equal(1, discovery.getPjtNum());
            Assert.Equal(IP, discovery.getPjtInfo(0).getIPAddr());

            int modelID = -1, curResID = -1, lensType = -1, lensIndex = -1, geoType = -1;
            discovery.ConnectTCP_GetModelInfo(IPAddress.Loopback, ref modelID, ref curResID, ref lensType, ref lensIndex, ref geoType);
            Assert.Equal(0x8051, modelID);
            Assert.Equal(4, (curResID & 0xF800) >> 11);
            Assert.Equal(0x12, lensType);
            Assert.Equal(0, geoType);
            Assert.Equal(IP, discovery.m_ServiceIP);

            // A lens type of another model is not listed.
            projector.LensType = 0x10;
            discovery.startWithIPAddr(null, new DoWorkEventArgs(null), IP, "");
            // The lens type is restored before the assert, so a failure here still leaves 0x12 for
            // the other tests.
            projector.LensType = 0x12;
            Assert.Equal(0, discovery.getPjtNum());
        }
    }
}
