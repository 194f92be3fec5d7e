using System;
using Brareza.SoftwareManagement.CommandLineUtility;
using Xunit;

namespace Brareza.Tests
{
	public class CommandLineGenerationTests
	{
		[Theory]
		[InlineData("msiexec.exe /i \"setup.msi\" /qn ALLUSERS=2", InstallMode.Install)]
		[InlineData("msiexec.exe /x {11111111-2222-3333-4444-555555555555} /qb-!", InstallMode.Uninstall)]
		[InlineData("msiexec.exe /fvomus a.msi", InstallMode.Repair)]
		public void MsiCommandLineModeIsTakenFromTheFirstMainSwitch(string line, InstallMode mode)
		{
			MSICmdLineParserGenerator msi = MSICmdLineParserGenerator.ParseString(line);
			Assert.Equal(mode, msi.Mode);
			Assert.StartsWith("msiexec.exe /", msi.GetCommandLine());
		}

		[Fact]
		public void MsiSwitchesAreWrittenBackInCanonicalForm()
		{
			Assert.Contains("/qb-!", MSICmdLineParserGenerator.ParseString("msiexec.exe /i a.msi /qb-!").GetCommandLine());
			Assert.Contains("/fovmus a.msi", MSICmdLineParserGenerator.ParseString("msiexec.exe /fvomus a.msi").GetCommandLine());
			Assert.Null(MSICmdLineParserGenerator.ParseString(""));
		}

		[Fact]
		public void SvsLinesRoundTripThroughParseAndGenerate()
		{
			// No group of this GUID starts with A or F, which the parser would read as options.
			Guid layer = new Guid("12345678-1234-4234-9234-123456789012");
			SvsCommandLineGeneration svs = new SvsCommandLineGeneration { LayerGuid = layer, ForceCmdOption = true };
			SvsCommandLineGeneration.ParseCmdLine("svscmd.exe " + layer + " reset deactivate -f", ref svs);
			Assert.Equal(SVSInstallMode.ResetAndDeactivate, svs.InstallationMode);
			Assert.Equal("SVSCMD.EXE " + layer + " RESET -F DEACTIVATE -F", svs.GetCmdLine(svs));

			svs.InstallationMode = SVSInstallMode.Deactivate;
			svs.NoDesktopRefreshOption = true;
			Assert.Equal("SVSCMD.EXE " + layer + " DEACTIVATE -F -NDR", svs.GetCmdLine(svs));
		}
	}
}
