using System;
using CGController;
using CGObjects;
using TorraLor.Tests.CGController;
using Xunit;

namespace TorraLor.Tests.CGObjects
{
	/// <summary>
	/// Not run beside the CGControl tests: both fixtures write and delete the same loco .ini files.
	/// </summary>
	[CollectionDefinition("EcosIni", DisableParallelization = true)]
	public class EcosIniCollection
	{
	}

	/// <summary>
	/// The loco objects against the command-station stand-in (stubs/ECoS, layout.txt), built by
	/// CGControl as the program does.
	/// </summary>
	[Collection("EcosIni")]
	public class ECoSObjectsTests : IClassFixture<EcosFixture>
	{
		private readonly EcosFixture m_Ecos;

		public ECoSObjectsTests(EcosFixture ecos)
		{
			m_Ecos = ecos;
		}

		private static ECoSLok Lok(CGControl control, int id)
		{
			return Array.Find(control.ECoSLokList, l => l.ID == id);
		}

		[Fact]
		public void FunctionAndSpeedKeepAControlHeldBefore()
		{
			CGControl control = m_Ecos.Control;
			ECoSLok lok = Lok(control, 1000);
			lok.HasControl = true;
			Assert.True(EcosFixture.WaitFor(() => lok.HasControl && control.CGCom.Idle));

			lok.Functions[4].Setting = true;
			lok.Speed = 20;

			Assert.True(EcosFixture.WaitFor(() => m_Ecos.Server.GetValue(1000, "speed") == "20" && control.CGCom.Idle));
			Assert.Equal("1", m_Ecos.Server.GetValue(1000, "func[4]"));
			Assert.True(lok.HasControl);

			lok.Stop();
			lok.Functions[4].Setting = false;
			lok.HasControl = false;
			Assert.True(EcosFixture.WaitFor(() => !lok.HasControl && control.CGCom.Idle));
		}

		[Fact]
		public void DeInitStopsALocoWithSpeedCalculation()
		{
			// Stop on exit; BR 89.ini: speed calculation, forwards 1 s from 0 to 126.
			CGControl control = new CGControl("127.0.0.1", m_Ecos.Server.Port, true, false);
			string error;
			Assert.True(control.Init(out error, false, 0, 0, 0, 0), error);
			Assert.True(EcosFixture.WaitFor(() => control.ECoSLokList != null && control.ECoSSchaltartikelList != null &&
				control.ECoSS88List != null && control.CGCom.Idle));
			Lok(control, 1001).Speed = 60;
			Assert.True(EcosFixture.WaitFor(() => m_Ecos.Server.GetValue(1001, "speed") == "60"));

			control.DeInit(false);

			Assert.True(EcosFixture.WaitFor(() => m_Ecos.Server.GetValue(1001, "speed") == "0"));
		}
	}
}
