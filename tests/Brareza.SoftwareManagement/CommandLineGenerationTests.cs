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
			Guid layer = new Guid("12345678-1234-4234-9234-123456789012");
			SvsCommandLineGeneration svs = new SvsCommandLineGeneration { LayerGuid = layer, ForceCmdOption = true };
			SvsCommandLineGeneration.ParseCmdLine("svscmd.exe " + layer + " reset deactivate -f", ref svs);
			Assert.Equal(SVSInstallMode.ResetAndDeactivate, svs.InstallationMode);
			Assert.Equal("SVSCMD.EXE " + layer + " RESET -F DEACTIVATE -F", svs.GetCmdLine(svs));

			svs.InstallationMode = SVSInstallMode.Deactivate;
			svs.NoDesktopRefreshOption = true;
			Assert.Equal("SVSCMD.EXE " + layer + " DEACTIVATE -F -NDR", svs.GetCmdLine(svs));
		}

		[Fact]
		public void MsiModeComesFromTheMainSwitchAfterUiSwitchesAndRestartWordsStay()
		{
			MSICmdLineParserGenerator msi = MSICmdLineParserGenerator.ParseString("msiexec.exe /qn /i a.msi");
			Assert.Equal(InstallMode.Install, msi.Mode);
			Assert.Equal("a.msi", msi.MsiFilePath);
			Assert.Equal(InstallMode.Advertise, MSICmdLineParserGenerator.ParseString("msiexec.exe /jm a.msi").Mode);
			Assert.EndsWith("/passive /promptrestart", MSICmdLineParserGenerator.ParseString("msiexec.exe /i a.msi /passive /promptrestart").GetCommandLine());
		}

		[Fact]
		public void MsiRestartSwitchIsKeptAfterAQSwitch()
		{
			Assert.Equal("msiexec.exe /i a.msi /qn /norestart", MSICmdLineParserGenerator.ParseString("msiexec.exe /i a.msi /qn /norestart").GetCommandLine());
		}

		[Fact]
		public void SvsOptionsAreReadOnlyFromTheirOwnTokens()
		{
			Guid layer = new Guid("a2345678-f234-4234-9234-123456789012");
			SvsCommandLineGeneration svs = new SvsCommandLineGeneration();
			SvsCommandLineGeneration.ParseCmdLine("svscmd.exe " + layer + " reset", ref svs);
			Assert.Equal(SVSInstallMode.Reset, svs.InstallationMode);
			Assert.False(svs.ForceCmdOption);
			SvsCommandLineGeneration.ParseCmdLine("svscmd.exe " + layer + " r d -f", ref svs);
			Assert.Equal(SVSInstallMode.ResetAndDeactivate, svs.InstallationMode);
			SvsCommandLineGeneration.ParseCmdLine("svscmd.exe ", ref svs);
			Assert.Equal(Guid.Empty, svs.LayerGuid);
		}
	}
}
