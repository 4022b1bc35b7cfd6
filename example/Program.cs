// Does the script host's part: loads SafeCrack, then runs one frame for each line of standard input,
// holding the keys named on that line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;

/// <summary>
/// Builds a world with the player at a fixed spot and heading 0, then constructs SafeCrack so that
/// it registers itself with the host. Each input line is parsed as key names, ignoring case. W
/// moves an unfrozen player one metre along ForwardVector before the frame runs. A, D, H and Right
/// map to the control numbers that frame holds, and any key held on the previous line but absent
/// now is sent as released. After each frame, its sprites, sounds, help text and the player's money
/// are printed.
/// </summary>
static class Program
{
	static void Main()
	{
		Dictionary<Keys, int> controls = new Dictionary<Keys, int> { { Keys.A, 34 }, { Keys.D, 9 }, { Keys.H, 74 }, { Keys.Right, 175 } };
		Host.NewWorld(new Vector3(1735.22f, 6416.86f, 34.80502f), 0);
		new SafeCrack();
		List<Keys> held = new List<Keys>();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			List<Keys> keys = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(name => (Keys)Enum.Parse(typeof(Keys), name, true)).ToList();
			Ped player = Game.Player.Character;
			if (keys.Contains(Keys.W) && !player.FreezePosition)
			{
				player.Position += player.ForwardVector;
			}
			Frame frame = Host.RunFrame(keys.Where(controls.ContainsKey).Select(key => controls[key]).ToArray(), held.Except(keys).ToArray());
			held = keys;
			foreach (Sprite sprite in frame.Sprites)
			{
				Console.WriteLine("drew " + sprite.Dictionary + " " + sprite.Name + " at " + sprite.X + ", " + sprite.Y + " heading " + sprite.Heading);
			}
			foreach (string sound in frame.Sounds)
			{
				Console.WriteLine("played " + sound);
			}
			if (frame.HelpText != null)
			{
				Console.WriteLine("help: " + frame.HelpText);
			}
			Console.WriteLine("money " + Game.Player.Money);
		}
	}
}
