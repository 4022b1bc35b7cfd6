// Stand-in for the game and its .NET script host, which no registry serves: only the members that
// src/SafeCrack.cs calls, and the host's side (Host) that the start and the tests drive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA.Math
{
	public struct Vector3
	{
		public float X, Y, Z;
		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}
		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}
		public static Vector3 operator *(Vector3 a, float f)
		{
			return new Vector3(a.X * f, a.Y * f, a.Z * f);
		}
	}
}

namespace GTA.Native
{
	public enum Hash : ulong
	{
		REQUEST_STREAMED_TEXTURE_DICT, REQUEST_ANIM_DICT, HAS_ANIM_DICT_LOADED, REQUEST_AMBIENT_AUDIO_BANK, HAS_STREAMED_TEXTURE_DICT_LOADED,
		GET_RANDOM_INT_IN_RANGE, GET_RANDOM_FLOAT_IN_RANGE, SET_FOLLOW_PED_CAM_VIEW_MODE, GET_HASH_KEY, PLAY_SOUND_FRONTEND,
		SET_STREAMED_TEXTURE_DICT_AS_NO_LONGER_NEEDED, REMOVE_ANIM_DICT, RELEASE_NAMED_SCRIPT_AUDIO_BANK, STOP_SOUND, RELEASE_SOUND_ID,
		DRAW_SPRITE, IS_CONTROL_PRESSED, IS_CONTROL_JUST_PRESSED, IS_DISABLED_CONTROL_PRESSED, _PLAY_AMBIENT_SPEECH1, IS_ENTITY_PLAYING_ANIM,
		TASK_PLAY_ANIM, SET_SCRIPT_GFX_DRAW_ORDER, SET_ENTITY_LOAD_COLLISION_FLAG,
		_SET_TEXT_COMPONENT_FORMAT, _ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, _0x238FFE5C7B0498A6
	}

	public static class Function
	{
		public static void Call(Hash hash, params object[] args)
		{
			Call<object>(hash, args);
		}
		public static T Call<T>(Hash hash, params object[] args)
		{
			object result = null;
			// Natives not listed here have no effect in this stub. The two *_LOADED checks and the
			// audio bank request always succeed at once, and IS_ENTITY_PLAYING_ANIM always reports
			// false, where the game answers from its real state.
			switch (hash)
			{
				case Hash.GET_RANDOM_INT_IN_RANGE: result = Host.Random.Next((int)args[0], (int)args[1]); break;
				case Hash.GET_RANDOM_FLOAT_IN_RANGE: result = (float)args[0] + (float)Host.Random.NextDouble() * ((float)args[1] - (float)args[0]); break;
				case Hash.GET_HASH_KEY: result = new Model((string)args[0]).Hash; break;
				case Hash.IS_CONTROL_PRESSED:
				case Hash.IS_DISABLED_CONTROL_PRESSED: result = Host.Held.Contains((int)args[1]); break;
				case Hash.IS_CONTROL_JUST_PRESSED: result = Host.Held.Contains((int)args[1]) && !Host.HeldBefore.Contains((int)args[1]); break;
				case Hash.HAS_ANIM_DICT_LOADED:
				case Hash.HAS_STREAMED_TEXTURE_DICT_LOADED:
				case Hash.REQUEST_AMBIENT_AUDIO_BANK: result = true; break;
				case Hash.IS_ENTITY_PLAYING_ANIM: result = false; break;
				case Hash.DRAW_SPRITE: Host.Shown.Sprites.Add(new Sprite { Dictionary = (string)args[0], Name = (string)args[1], X = (float)args[2], Y = (float)args[3], Heading = (float)args[6] }); break;
				case Hash.PLAY_SOUND_FRONTEND:
				case Hash._PLAY_AMBIENT_SPEECH1: Host.Shown.Sounds.Add((string)args[1]); break;
				case Hash._ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME: Host.Text = (string)args[0]; break;
				case Hash._0x238FFE5C7B0498A6: Host.Shown.HelpText = Host.Text; break;
				case (Hash)0xC7034807558DDFCA: result = Host.DiedAt < 0 ? -1 : Game.GameTime - Host.DiedAt; break;
				case (Hash)0xF1307EF624A80D87: result = 16f / 9f; break;
			}
			return (T)Convert.ChangeType(result, typeof(T));
		}
	}
}

namespace GTA
{
	public abstract class Script
	{
		public event EventHandler Tick;
		public event KeyEventHandler KeyUp;
		protected Script()
		{
			Host.Scripts.Add(this);
		}
		/// <summary>
		/// This stub only adds ms to Game.GameTime and returns at once, while the real script host
		/// suspends the calling script for that time and the game keeps running.
		/// </summary>
		public static void Wait(int ms)
		{
			Game.GameTime += ms;
		}
		internal void RunFrame(Keys[] released)
		{
			foreach (Keys key in released)
			{
				KeyUp?.Invoke(this, new KeyEventArgs(key));
			}
			Tick?.Invoke(this, EventArgs.Empty);
		}
	}

	public static class Game
	{
		public static Player Player { get; internal set; }
		public static int GameTime { get; internal set; }
	}

	public class Player
	{
		public Ped Character { get; internal set; }
		public int Money { get; set; }
	}

	public abstract class Entity
	{
		public Vector3 Position { get; set; }
		public Vector3 Rotation { get; set; }
		public float Heading
		{
			get { return Rotation.Z; }
			set { Rotation = new Vector3(Rotation.X, Rotation.Y, value); }
		}
		/// <summary>
		/// These vectors use only the heading, and UpVector is fixed straight up. In the game, all
		/// three follow the entity's full rotation.
		/// </summary>
		public Vector3 ForwardVector
		{
			get { return new Vector3(-Sin(Heading), Cos(Heading), 0); }
		}
		public Vector3 RightVector
		{
			get { return new Vector3(Cos(Heading), Sin(Heading), 0); }
		}
		public Vector3 UpVector
		{
			get { return new Vector3(0, 0, 1); }
		}
		static float Sin(float degrees)
		{
			return (float)System.Math.Sin(degrees * System.Math.PI / 180);
		}
		static float Cos(float degrees)
		{
			return (float)System.Math.Cos(degrees * System.Math.PI / 180);
		}
	}

	public class Ped : Entity
	{
		public bool FreezePosition { get; set; }
		public PedWeapons Weapons { get; } = new PedWeapons();
		public PedTasks Task { get; } = new PedTasks();
	}

	public class PedWeapons
	{
		/// <summary>
		/// The body is empty, so no weapon is given, where the game would hand it to the ped. The
		/// task methods below are empty in the same way.
		/// </summary>
		public void Give(WeaponHash weapon, int ammo, bool equip, bool loaded)
		{
		}
	}

	public class PedTasks
	{
		public void ClearAnimation(string dictionary, string name)
		{
		}
		public void ClearAllImmediately()
		{
		}
	}

	public enum WeaponHash
	{
		Unarmed
	}

	public class Prop : Entity
	{
		static int lastHandle;
		public int Handle { get; } = ++lastHandle;
		public Model Model { get; internal set; }
		public bool IsPersistent { get; set; }
		public bool HasCollision { get; set; }
		public void Delete()
		{
			World.Props.Remove(this);
		}
	}

	public class Model
	{
		public int Hash { get; }
		/// <summary>
		/// Every model counts as present, valid and loaded, and Request does nothing, where the
		/// game reports only models it actually has.
		/// </summary>
		public bool IsInCdImage { get { return true; } }
		public bool IsValid { get { return true; } }
		public bool IsLoaded { get { return true; } }
		public Model(string name)
		{
			uint hash = 0;
			foreach (char c in name.ToLowerInvariant())
			{
				hash += c;
				hash += hash << 10;
				hash ^= hash >> 6;
			}
			hash += hash << 3;
			hash ^= hash >> 11;
			hash += hash << 15;
			Hash = unchecked((int)hash);
		}
		public void Request(int timeout)
		{
		}
		public void MarkAsNoLongerNeeded()
		{
		}
	}

	public class Camera
	{
	}

	public static class World
	{
		internal static List<Prop> Props = new List<Prop>();
		public static Camera RenderingCamera { get; set; }
		public static Prop[] GetNearbyProps(Vector3 position, float radius)
		{
			return Props.Where(prop => GetDistance(prop.Position, position) <= radius).ToArray();
		}
		public static Prop CreateProp(Model model, Vector3 position, Vector3 rotation, bool dynamic, bool placeOnGround)
		{
			Prop prop = new Prop { Model = model, Position = position, Rotation = rotation };
			Props.Add(prop);
			return prop;
		}
		public static float GetDistance(Vector3 a, Vector3 b)
		{
			return (float)System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
		}
	}

	public class ScriptSettings
	{
		Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public static ScriptSettings Load(string path)
		{
			ScriptSettings settings = new ScriptSettings();
			string section = "";
			foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
			{
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
				}
				else if (line.Contains("="))
				{
					int equals = line.IndexOf('=');
					settings.values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
			return settings;
		}
		public T GetValue<T>(string section, string name, T defaultValue)
		{
			string text;
			if (!values.TryGetValue(section + "]" + name, out text))
			{
				return defaultValue;
			}
			if (typeof(T).IsEnum)
			{
				return (T)Enum.Parse(typeof(T), text, true);
			}
			return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	public class Sprite
	{
		public string Dictionary, Name;
		public float X, Y, Heading;
	}

	// What one frame drew, played and showed.
	public class Frame
	{
		public List<Sprite> Sprites = new List<Sprite>();
		public List<string> Sounds = new List<string>();
		public string HelpText;
	}

	// The script host's and the engine's side: a fresh world, the controls held in a frame, the frames, the player's death.
	public static class Host
	{
		internal static List<Script> Scripts = new List<Script>();
		internal static HashSet<int> Held = new HashSet<int>(), HeldBefore = new HashSet<int>();
		internal static Frame Shown = new Frame();
		internal static string Text;
		internal static int DiedAt = -1;
		internal static Random Random = new Random();
		public static void NewWorld(Vector3 position, float heading)
		{
			Scripts.Clear();
			World.Props.Clear();
			Held.Clear();
			Shown = new Frame();
			Game.GameTime = 60000;
			DiedAt = -1;
			Game.Player = new Player { Character = new Ped { Position = position, Heading = heading } };
		}
		public static Frame RunFrame(int[] controls, params Keys[] released)
		{
			HeldBefore = Held;
			Held = new HashSet<int>(controls);
			foreach (Script script in Scripts.ToList())
			{
				script.RunFrame(released);
			}
			Frame frame = Shown;
			Shown = new Frame();
			Game.GameTime += 16;
			return frame;
		}
		public static void Die()
		{
			DiedAt = Game.GameTime;
		}
	}
}
