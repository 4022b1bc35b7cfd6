/*
 * Each test rebuilds the static host world through Load or Host.NewWorld, so the tests share Host,
 * World and Game state and rely on that reset. Release sends a key-up, Press holds a control for
 * one frame and then lets go, and TurnUntil repeats Press while the shared pins counter, fed from
 * pin-fall sounds, is below its target. Assertions read the frame's sprites, sounds and help text,
 * the props near the spots, the player's money and FreezePosition.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

// Drives SafeCrack as the game's script host does: frames with the controls held, KeyUp, the player's death, Script.Wait.
public class SafeCrackTests
{
	/// <summary>
	/// These are the control numbers that example/Program.cs maps from A, D, H and the Right arrow.
	/// </summary>
	const int Anticlockwise = 34, Clockwise = 9, QuitH = 74, QuitRight = 175;
	static readonly int[] NoControl = new int[0];
	static readonly Vector3 FirstSpot = new Vector3(1735.22f, 6420.86f, 34.80502f);
	static Ped Player { get { return Game.Player.Character; } }

	static Frame last;
	static int pins;

	// The player stands `distance` m in front of the first safe spot, facing it; the first frame places the safes.
	static void Load(float distance)
	{
		// Heading 0 gives ForwardVector (0, 1, 0), so standing `distance` short in Y faces the
		// spot; with distance 2 the player stands at Y 6418.86.
		Host.NewWorld(new Vector3(FirstSpot.X, FirstSpot.Y - distance, FirstSpot.Z), 0);
		new SafeCrack();
		last = Host.RunFrame(NoControl);
		pins = 0;
	}

	static Frame Release(Keys key)
	{
		return Host.RunFrame(NoControl, key);
	}

	// A frame holding the control, then one holding none, in which a pin falls if the dial stands on its number.
	static Frame Press(int control)
	{
		Host.RunFrame(new[] { control });
		last = Host.RunFrame(NoControl);
		pins += last.Sounds.Count(sound => sound.StartsWith("TUMBLER_PIN_FALL"));
		return last;
	}

	static bool Drew(Frame frame, string name)
	{
		return frame.Sprites.Any(sprite => sprite.Name == name);
	}

	static float Dial(Frame frame)
	{
		return frame.Sprites.Single(sprite => sprite.Name == "Dial").Heading;
	}

	static string[] Locks(Frame frame)
	{
		return frame.Sprites.Where(sprite => sprite.Name.StartsWith("lock")).OrderBy(sprite => sprite.X).Select(sprite => sprite.Name).ToArray();
	}

	// Turns the dial a notch at a time, as a player feels for the numbers, until that many pins have fallen
	// (two numbers may be the same, and then their pins fall together).
	static Frame TurnUntil(int control, int fallen)
	{
		// The dial tests show one notch is 3.6 degrees, so 100 notches make a full turn; the cap
		// of 110 ends the loop a little past a full turn if no pin falls.
		for (int notch = 0; notch < 110 && pins < fallen; notch++)
		{
			Press(control);
		}
		return last;
	}

	static Frame Crack()
	{
		TurnUntil(Anticlockwise, 1);
		TurnUntil(Clockwise, 2);
		return TurnUntil(Anticlockwise, 3);
	}

	static Prop[] Near(Vector3 position, string model, float radius = 2f)
	{
		return World.GetNearbyProps(position, radius).Where(prop => prop.Model.Hash == new Model(model).Hash).ToArray();
	}

	[Fact]
	public void SettingsComeFromTheIni()
	{
		string shipped = File.ReadAllText("scripts/SafeCracker.ini");
		try
		{
			File.WriteAllText("scripts/SafeCracker.ini", "[Settings]\nStartKey=K\nCoolDown=1000\nMinCash=700\nMaxCash=701\nLoadOptionalSafes=false\n");
			Load(2);
			Assert.Empty(World.GetNearbyProps(FirstSpot, 5f));

			// The lower-case [settings] still matches because the stub compares keys ignoring
			// case. MinCash 700 and MaxCash 701 make 700 the only payout the assertion accepts,
			// and a CoolDown of 1000 ms lets K start again after Script.Wait(1000).
			File.WriteAllText("scripts/SafeCracker.ini", "[settings]\nStartKey=K\nCoolDown=1000\nMinCash=700\nMaxCash=701\n");
			Load(2);
			Assert.False(Drew(Release(Keys.U), "Dial"));
			Assert.True(Drew(Release(Keys.K), "Dial"));
			Crack();
			Assert.Equal(700, Game.Player.Money);
			Script.Wait(1000);
			Assert.True(Drew(Release(Keys.K), "Dial"));
		}
		finally
		{
			File.WriteAllText("scripts/SafeCracker.ini", shipped);
		}
	}

	[Fact]
	public void FirstFramePlacesOneSafeAtEachSpot()
	{
		// The player starts at the origin, far from the spots, and a body and a door already stand
		// at FirstSpot; the single-prop checks below require exactly one of each there after the
		// first frame.
		Host.NewWorld(new Vector3(0, 0, 0), 0);
		World.CreateProp(new Model("v_ilev_gangsafe"), FirstSpot, new Vector3(), false, false);
		World.CreateProp(new Model("v_ilev_gangsafedoor"), FirstSpot, new Vector3(), false, false);
		new SafeCrack();
		Host.RunFrame(NoControl);

		Prop[] bodies = Near(new Vector3(), "v_ilev_gangsafe", 100000f);
		Prop[] doors = Near(new Vector3(), "v_ilev_gangsafedoor", 100000f);
		Assert.Equal(14, bodies.Length);
		Assert.Equal(14, doors.Length);
		Assert.All(bodies, body => Assert.Single(doors, door => World.GetDistance(door.Position, body.Position + body.UpVector * -0.68f) < 0.01f && door.Heading == body.Heading));
		Prop first = Assert.Single(Near(FirstSpot, "v_ilev_gangsafe"));
		Assert.Equal(FirstSpot.Z - 0.8f, first.Position.Z, 3);
		Assert.Equal(334.6f, first.Heading);
		Assert.Single(Near(FirstSpot, "v_ilev_gangsafedoor"));
	}

	[Fact]
	public void StartKeyNearADoorStartsTheDial()
	{
		Load(4);
		// At 4 m the start key does nothing. At 2 m it freezes the player, places them 1 to 1.3 m
		// from the door and draws the dial.
		Frame away = Release(Keys.U);
		Assert.Empty(away.Sprites);
		Assert.False(Player.FreezePosition);

		Player.Position = new Vector3(FirstSpot.X, FirstSpot.Y - 2, FirstSpot.Z);
		Frame frame = Release(Keys.U);
		Assert.True(Player.FreezePosition);
		Assert.InRange(World.GetDistance(Player.Position, Near(FirstSpot, "v_ilev_gangsafedoor")[0].Position), 1f, 1.3f);
		Assert.True(Drew(frame, "Dial_BG"));
		Assert.Equal(new[] { "lock_closed", "lock_closed", "lock_closed" }, Locks(frame));
		Assert.Equal("select ~INPUT_FRONTEND_RIGHT~ to quit", frame.HelpText);
	}

	[Fact]
	public void DialTurnsAndTheWrongWayResetsIt()
	{
		Load(2);
		Release(Keys.U);
		// One Press turns the dial one notch, to -3.6 degrees. With the control held, the dial
		// turns a second notch at once, with TUMBLER_TURN, holds it for the next fifteen frames
		// and has made a third notch by the eighteenth held frame.
		Assert.Equal(-3.6f, Dial(Press(Anticlockwise)), 3);
		Assert.Contains("TUMBLER_TURN", Host.RunFrame(new[] { Anticlockwise }).Sounds);
		for (int frame = 0; frame < 15; frame++)
		{
			Assert.Equal(-7.2f, Dial(Host.RunFrame(new[] { Anticlockwise })), 3);
		}
		Host.RunFrame(new[] { Anticlockwise });
		Assert.Equal(-10.8f, Dial(Host.RunFrame(new[] { Anticlockwise })), 3);

		// Before any pin, clockwise is the wrong way, giving a curse and a reset; -356.4 degrees
		// is the same angle as +3.6.
		Frame wrong = Host.RunFrame(new[] { Clockwise });
		Assert.Contains("GENERIC_CURSE_MED", wrong.Sounds);
		Assert.Contains("TUMBLER_RESET", wrong.Sounds);
		Assert.Equal(-356.4f, Dial(Host.RunFrame(NoControl)), 3);
	}

	[Fact]
	public void ThreePinsOpenTheDoorOntoTheCash()
	{
		Load(2);
		Release(Keys.U);
		Frame first = TurnUntil(Anticlockwise, 1);
		// If numbers coincided, more than one pin may already be down; the lock sprites, ordered
		// left to right, show one open lock per fallen pin.
		if (pins < 3)
		{
			Assert.Equal(Enumerable.Range(0, 3).Select(i => i < pins ? "lock_open" : "lock_closed"), Locks(first));
		}
		Frame end = Crack();
		Assert.Equal(3, pins);
		Assert.Equal(new[] { "TUMBLER_PIN_FALL_FINAL", "SAFE_DOOR_OPEN", "PICK_UP" }, end.Sounds.SkipWhile(sound => sound != "TUMBLER_PIN_FALL_FINAL").ToArray());
	}

	[Fact]
	public void CashIsCollectedThenTheCooldownHolds()
	{
		Load(2);
		Release(Keys.U);
		Crack();
		// The door's heading is back to the body's 334.6, and the player is unfrozen.
		Assert.InRange(Game.Player.Money, 500, 4999);
		Assert.Empty(Near(Player.Position, "prop_money_bag_01"));
		Assert.Equal(334.6f, Near(FirstSpot, "v_ilev_gangsafedoor")[0].Heading, 3);
		Assert.False(Player.FreezePosition);

		Assert.False(Drew(Release(Keys.U), "Dial"));
		// After cracking, 29000 ms is not enough to restart but 30000 is; each frame run in
		// between also adds 16 ms.
		Script.Wait(29000);
		Assert.False(Drew(Release(Keys.U), "Dial"));
		Script.Wait(1000);
		Assert.True(Drew(Release(Keys.U), "Dial"));
	}

	[Fact]
	public void QuitEndsTheAttemptWithoutPay()
	{
		Load(2);
		foreach (int quit in new[] { QuitRight, QuitH })
		{
			Release(Keys.U);
			Press(Anticlockwise);
			Assert.Empty(Press(quit).Sprites);
			Assert.False(Player.FreezePosition);
		}
		Assert.Equal(0, Game.Player.Money);
	}

	[Fact]
	public void ARecentDeathDropsTheAttempt()
	{
		Load(2);
		Release(Keys.U);
		Host.Die();
		Assert.Empty(Host.RunFrame(NoControl).Sprites);
		Assert.False(Player.FreezePosition);

		Script.Wait(30000);
		Assert.True(Drew(Release(Keys.U), "Dial"));
	}

	[Fact]
	public void ThirdPinNeedsTheKeyLetGo()
	{
		Load(2);
		Release(Keys.U);
		TurnUntil(Anticlockwise, 1);
		TurnUntil(Clockwise, 2);
		if (pins == 3)
		{
			return; // the second and third numbers were the same: the third pin fell with the second
		}
		Frame frame = new Frame();
		for (int held = 0; held < 200 && !frame.Sounds.Contains("TUMBLER_RESET"); held++)
		{
			frame = Host.RunFrame(new[] { Anticlockwise });
			Assert.DoesNotContain("TUMBLER_PIN_FALL_FINAL", frame.Sounds);
		}
		Assert.Contains("TUMBLER_RESET", frame.Sounds);
	}

	[Fact]
	public void TurningBackAfterAPinResetsAllPins()
	{
		Load(2);
		Release(Keys.U);
		TurnUntil(Anticlockwise, 1);
		// With one pin down, clockwise is due next, so anticlockwise is the wrong way. If the
		// second pin fell together with the first, anticlockwise is due and clockwise is the wrong
		// way.
		Frame back = Host.RunFrame(new[] { pins == 1 ? Anticlockwise : Clockwise });
		Assert.Contains("TUMBLER_RESET", back.Sounds);
		Assert.Equal(new[] { "lock_closed", "lock_closed", "lock_closed" }, Locks(Host.RunFrame(NoControl)));
	}
}
