/*
 * A dial-turning safe-cracking minigame. On its first tick the script places safe bodies and doors
 * at fixed world positions. A session starts when the start key is released near a door prop, and
 * each tick then runs it until the player takes the cash, quits, or it is torn down. Sessions live
 * in a list, and the tick reads, draws and removes only index 0. Each tick reads controls, turns
 * the dial through RotateClock or RotateAntiClock, compares the dial position with the current
 * combination number and draws the dial and lock sprites. The third pin swings the door prop 90
 * degrees and spawns a cash bag; picking it up pays out, ends the session, swings the door back
 * and starts the cooldown that OnKeyUp checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Native;
using GTA.Math;
using System.Windows.Forms;

/// <summary>
/// Work happens only from the Tick and KeyUp handlers that the constructor subscribes.
/// </summary>
public class SafeCrack : Script
{

	/// <summary>
	/// One cracking session. The constructor loads assets and places the player. Each removal path
	/// in OnTick calls RemoveSafeCracker before RemoveAt, because that call releases the assets,
	/// unfreezes the player and switches the native flag back on.
	/// </summary>
	public class SafeCracker
	{
		//CLASS STARTUP
		public GTA.Prop CashPickup;
		/// <summary>
		/// Running stays true until the third pin's completion sequence finishes. DirectionRight
		/// true means the dial must be moved with RotateAntiClock (rotation rising); false means
		/// RotateClock. Turning the other way resets the dial.
		/// </summary>
		public bool Running, DirectionRight;
		/// <summary>
		/// Pins are set strictly in order, because each later pin's block in OnTick runs only when
		/// the earlier pins are set.
		/// </summary>
		public bool Pin_one, Pin_two, Pin_three;
		/// <summary>
		/// Combination positions, compared in OnTick against Rotation / 3.6.
		/// </summary>
		public int Number_One, Number_Two, Number_Three;
		/// <summary>
		/// Dial angle in degrees, moved in 3.6-degree steps between 0 and 356.4, which gives 100
		/// positions (position = Rotation / 3.6).
		/// </summary>
		public float Rotation;
		public SafeCracker()
		{
			Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, "GolfPutting", 0);
			Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, "MPSafeCracking", false);
			Function.Call(Hash.REQUEST_ANIM_DICT, "mini@safe_cracking");
			while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "mini@safe_cracking") || !Function.Call<bool>(Hash.REQUEST_AMBIENT_AUDIO_BANK, "SAFE_CRACK", 0, -1) || !Function.Call<bool>(Hash.REQUEST_AMBIENT_AUDIO_BANK, "DLC_Biker_Cracked_Sounds", 0, -1) || !Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, "MPSafeCracking") || !Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, "GolfPutting")) Script.Wait(0);
			Running = true;
			// A fresh session starts at position 0, and the first pin must be reached with the
			// rotation rising.
			DirectionRight = true;
			Rotation = 0;
			Pin_one = false;
			Pin_two = false;
			Pin_three = false;
			// Numbers between 10 and 90 keep the five hint positions on either side (for example
			// 10 - 5 = 5, 90 + 5 = 95) inside positions 0..99, so no hint needs to wrap around.
			Number_One = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 10, 90);
			Number_Two = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 10, 90);
			Number_Three = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 10, 90);
			Game.Player.Character.Weapons.Give(WeaponHash.Unarmed, 0, true, true);
			Function.Call(Hash.SET_FOLLOW_PED_CAM_VIEW_MODE, 1);
			// The flag switched off here is switched back on in RemoveSafeCracker and at
			// completion.
			Function.Call((Hash)0xED7F7EFE9FABF340, false);
			// A 3 m radius, wider than the 2.9 m search in OnKeyUp, so the door that started the
			// session is found again.
			Prop[] nearbyProps = World.GetNearbyProps(Game.Player.Character.Position, 3.0f);
			if (nearbyProps.Count() > 0)
			{
				for (int i = 0; i < nearbyProps.Count(); ++i)
				{
					// Doors match by the hash of their model name or by a fixed numeric hash; the
					// same pair test recurs throughout the file. If several doors match, each
					// overwrites the player's placement, so the last one in the array wins.
					if (nearbyProps[i].Model.Hash == Function.Call<int>(Hash.GET_HASH_KEY, "v_ilev_gangsafedoor") || nearbyProps[i].Model.Hash == -1346995970)
					{
						Game.Player.Character.FreezePosition = true;
						// Puts the player 0.5 m in front of the door (against its forward vector),
						// 0.66 m to its left and 0.8 m down, facing 10 degrees off the door's
						// heading. Freezing keeps the animations from moving the player.
						Game.Player.Character.Position = nearbyProps[i].Position + (nearbyProps[i].ForwardVector * -0.5f) + (nearbyProps[i].RightVector * -0.66f) + (nearbyProps[i].UpVector * -0.8f);
						Game.Player.Character.Heading = nearbyProps[i].Heading - 10.0f;
					}
				}
				// A second pass, run after the player is placed, deletes nearby props of two other
				// model hashes.
				for (int i = 0; i < nearbyProps.Count(); ++i)
				{
					if (nearbyProps[i].Model.Hash == 1785922871 || nearbyProps[i].Model.Hash == -170500011)
					{
						nearbyProps[i].Delete();
					}
				}
			}
		}
		//ROTATE THE DIAL CLOCKWISE
		public void RotateClock()
		{
			// One clockwise step lowers the angle by 3.6. At 0 or below it wraps to 356.4, so
			// position 0 goes to position 99.
			if (Rotation > 0)
			{
				Rotation -= 3.6f;
			}
			else
			{
				Rotation = 356.4f;
			}
			// The tick can step the dial every frame while a control is held, and each step plays
			// this sound again.
			Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "TUMBLER_TURN", "SAFE_CRACK_SOUNDSET", 1);
		}
		//ROTATE THE DIAL ANTICLOCKWISE
		public void RotateAntiClock()
		{
			// One anticlockwise step raises the angle. From 356.4 or above it wraps to 0, so
			// position 99 goes to position 0.
			if (Rotation < 356.4f)
			{
				Rotation += 3.6f;
			}
			else
			{
				Rotation = 0.0f;
			}
			Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "TUMBLER_TURN", "SAFE_CRACK_SOUNDSET", 1);
		}
		//CLASS REMOVE SAFECRACKER
		public void RemoveSafeCracker()
		{
			// Releases everything the constructor requested.
			Function.Call(Hash.SET_STREAMED_TEXTURE_DICT_AS_NO_LONGER_NEEDED, "GolfPutting");
			Function.Call(Hash.SET_STREAMED_TEXTURE_DICT_AS_NO_LONGER_NEEDED, "MPSafeCracking");
			Function.Call(Hash.REMOVE_ANIM_DICT, "mini@safe_cracking");
			Function.Call(Hash.RELEASE_NAMED_SCRIPT_AUDIO_BANK, "SAFE_CRACK");
			Function.Call(Hash.RELEASE_NAMED_SCRIPT_AUDIO_BANK, "DLC_Biker_Cracked_Sounds");
			Function.Call(Hash.STOP_SOUND, -1);
			Function.Call(Hash.RELEASE_SOUND_ID, -1);
			// Hands control back: unfreezes the player, switches the native flag back on, clears
			// the mini-game animations and clears any scripted rendering camera.
			Game.Player.Character.FreezePosition = false;
			Function.Call((Hash)0xED7F7EFE9FABF340, true);
			Game.Player.Character.Task.ClearAllImmediately();
			World.RenderingCamera = null;
		}
		//RESET THE DIAL BACK TO ZERO
		public void ResetSafe()
		{
			// Drops all pins but keeps the three numbers, so a retry uses the same combination.
			Rotation = 0;
			DirectionRight = true;
			Pin_one = false;
			Pin_two = false;
			Pin_three = false;
			Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "TUMBLER_RESET", "SAFE_CRACK_SOUNDSET", 1);
		}
	}

	//MAIN STARTUP
	ScriptSettings KeysData;
	/// <summary>
	/// Holds the sessions; only element 0 is ever used.
	/// </summary>
	List<SafeCracker> Safe_Cracker = new List<SafeCracker>();
	/// <summary>
	/// Parallel to Safe_Rotations: index i of both lists describes one safe. Startup indexes the
	/// rotations with the location index, so the two lists must stay the same length (14 each
	/// here).
	/// </summary>
	List<Vector3> Safe_Locations = new List<Vector3>();
	List<float> Safe_Rotations = new List<float>();
	/// <summary>
	/// Intervel is the game time of the last single-step press and drives hold-to-repeat.
	/// Time_of_Success is the game time of the last cash pickup. Cooldown is in milliseconds; it
	/// and the cash bounds are overwritten from the ini.
	/// </summary>
	int Safe_Cracker_Intervel = 0, Safe_Cracker_Time_of_Success = 0, Safe_Cracker_Cooldown = 30000, MinCash = 0, MaxCash = 0;
	/// <summary>
	/// LoadSafes is a one-shot flag that makes the first tick run Startup.
	/// </summary>
	bool LoadOptionalSafes = true, LoadSafes = true;
	public SafeCrack()
	{
		//ADD THE LOCATIONS
		Safe_Locations.Add(new Vector3(1735.22f, 6420.86f, 34.80502f));
		Safe_Locations.Add(new Vector3(1959.45f, 3749.25f, 32.10276f));
		Safe_Locations.Add(new Vector3(2672.7f, 3287.05f, 55.00016f));
		Safe_Locations.Add(new Vector3(546.1f, 2662.55f, 41.9243f));
		Safe_Locations.Add(new Vector3(-3250.259f, 1004.763f, 12.59851f));
		Safe_Locations.Add(new Vector3(-3048.12f, 585.9f, 7.6724f));
		Safe_Locations.Add(new Vector3(378.55f, 333.4986f, 103.3342f));
		Safe_Locations.Add(new Vector3(2549.05f, 385.23f, 108.3908f));
		Safe_Locations.Add(new Vector3(28.54f, -1338.98f, 29.26483f));
		Safe_Locations.Add(new Vector3(1708.3f, 4920.4f, 41.83146f));
		Safe_Locations.Add(new Vector3(-1829.558f, 798.8604f, 137.945f));
		Safe_Locations.Add(new Vector3(1159.254f, -313.7326f, 68.97286f));
		Safe_Locations.Add(new Vector3(-710, -903.8f, 18.98339f));
		Safe_Locations.Add(new Vector3(-43.4f, -1747.95f, 29.18881f));
		//ADD THE HEADINGS
		Safe_Rotations.Add(334.6f);
		Safe_Rotations.Add(30);
		Safe_Rotations.Add(59);
		Safe_Rotations.Add(187);
		Safe_Rotations.Add(84.81945f);
		Safe_Rotations.Add(108.5598f);
		Safe_Rotations.Add(346.2444f);
		Safe_Rotations.Add(88.7537f);
		Safe_Rotations.Add(0);
		Safe_Rotations.Add(324.9322f);
		Safe_Rotations.Add(131.5848f);
		Safe_Rotations.Add(98.38525f);
		Safe_Rotations.Add(90.58581f);
		Safe_Rotations.Add(50.60119f);
		//G0T THE SETTINGS
		KeysData = ScriptSettings.Load("scripts//SafeCracker.ini");
		Safe_Cracker_Cooldown = KeysData.GetValue<int>("settings", "CoolDown", 30000);
		MinCash = KeysData.GetValue<int>("settings", "MinCash", 500);
		MaxCash = KeysData.GetValue<int>("settings", "MaxCash", 5000);
		LoadOptionalSafes = KeysData.GetValue<bool>("settings", "LoadOptionalSafes", true);
		//START THE SCRIPT
		Tick += OnTick;
		KeyUp += OnKeyUp;
		// Seeds the repeat timer so the hold check starts from the load time.
		Safe_Cracker_Intervel = Game.GameTime;
	}

	//ON TICK
	public void OnTick(object o, EventArgs e)
	{
		//LOAD THE SAFES
		if (LoadSafes)
		{
			// Startup waits on model loads with Script.Wait, and clearing the flag afterwards
			// makes it run once.
			Startup();
			LoadSafes = false;
		}
		//REMOVE CASHBAG OR SAFECRACKER
		if (Function.Call<int>((Hash)0xC7034807558DDFCA) < Safe_Cracker_Cooldown & Function.Call<int>((Hash)0xC7034807558DDFCA) != -1)
		{
			if (Safe_Cracker.Count > 0)
			{
				if (Safe_Cracker[0].CashPickup != null)
				{
					// Before the bag is deleted, its position is used to find door props within 2
					// m. Those doors are turned back by the 90 degrees added at completion.
					Prop[] nearbyProps = World.GetNearbyProps(Safe_Cracker[0].CashPickup.Position, 2.0f);
					for (int i = 0; i < nearbyProps.Count(); ++i)
					{
						if (nearbyProps[i].Model.Hash == Function.Call<int>(Hash.GET_HASH_KEY, "v_ilev_gangsafedoor") || nearbyProps[i].Model.Hash == -1346995970)
						{
							nearbyProps[i].Rotation = new Vector3(nearbyProps[i].Rotation.X, nearbyProps[i].Rotation.Y, nearbyProps[i].Rotation.Z - 90.0f);
						}
					}
					(Safe_Cracker[0]).CashPickup.Delete();
				}
				// Releases the session's assets and player state before dropping it from the list.
				Safe_Cracker[0].RemoveSafeCracker();
				Safe_Cracker.RemoveAt(0);
			}
		}

		//IF SAFECRACKER IS STILL RUNNING, RUN THE CODE
		if (Safe_Cracker.Count > 0)
		{
			//THE STARTUP
			float Sprite_Width = 0.3f;
			float Sprite_Height = Sprite_Width;
			float Dial_X = 0.5f;
			float Dial_Y = 0.5f;
			// The height becomes the width times this native's return value, so the two can
			// differ.
			Sprite_Height *= Function.Call<float>((Hash)0xF1307EF624A80D87, true);
			//all locks open once the safe is finished
			if (!Safe_Cracker[0].Running)
			{
				if ((Safe_Cracker[0].Pin_one) && (Safe_Cracker[0].Pin_two) && (Safe_Cracker[0].Pin_three))
				{
					Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.4f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
					Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.5f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
					Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.6f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
				}
			}
			//The Safe is running, do the following
			if (Safe_Cracker[0].Running)
			{
				//turning the wrong way resets the dial
				if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 2, 9) && Safe_Cracker[0].DirectionRight)
				{
					Function.Call(Hash._PLAY_AMBIENT_SPEECH1, Game.Player.Character, "GENERIC_CURSE_MED", "SPEECH_PARAMS_FORCE", 1);
					Safe_Cracker[0].ResetSafe();
				}
				if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 2, 34) && !Safe_Cracker[0].DirectionRight)
				{
					Function.Call(Hash._PLAY_AMBIENT_SPEECH1, Game.Player.Character, "GENERIC_CURSE_MED", "SPEECH_PARAMS_FORCE", 1);
					Safe_Cracker[0].ResetSafe();
				}
				//This won't trigger if the animation is playing already
				if (!(Function.Call<bool>(Hash.IS_CONTROL_JUST_PRESSED, 2, 9) && Function.Call<bool>(Hash.IS_CONTROL_JUST_PRESSED, 2, 34)))
				{
					if (!Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Game.Player.Character, "mini@safe_cracking", "idle_base", 3))
					{
						Game.Player.Character.Task.ClearAnimation("mini@safe_cracking", "dial_turn_clock_fast");
						Game.Player.Character.Task.ClearAnimation("mini@safe_cracking", "dial_turn_anti_fast");
						Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character, "mini@safe_cracking", "idle_base", 1f, 0.1f, 2000, 0, 0f, 1, 1, 1);
					}
				}
				// These checks run after the idle block, so a held control clears the idle
				// animation just started and plays a turning animation, unless that animation is
				// already playing.
				if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 2, 9))
				{
					//final safe animation and rotating movements
					Game.Player.Character.Task.ClearAnimation("mini@safe_cracking", "idle_base");
					Game.Player.Character.Task.ClearAnimation("mini@safe_cracking", "dial_turn_clock_fast");

					if (!Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Game.Player.Character, "mini@safe_cracking", "dial_turn_anti_fast", 3))
					{
						Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character, "mini@safe_cracking", "dial_turn_anti_fast", 1f, 0.1f, 1000, 0, 0f, 1, 1, 1);
					}
				}

				if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 2, 34))
				{
					//final safe animation and rotating movements
					Game.Player.Character.Task.ClearAnimation("mini@safe_cracking", "idle_base");
					Game.Player.Character.Task.ClearAnimation("mini@safe_cracking", "dial_turn_anti_fast");

					if (!Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, Game.Player.Character, "mini@safe_cracking", "dial_turn_clock_fast", 3))
					{
						Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character, "mini@safe_cracking", "dial_turn_clock_fast", 1f, 0.1f, 1000, 0, 0f, 1, 1, 1);
					}
				}

				//First Pin
				if (!Safe_Cracker[0].Pin_one)
				{
					// The marker sits left at 90 degrees for pins one and three, and right at 270
					// degrees for pin two, matching the required direction.
					Function.Call(Hash.DRAW_SPRITE, "GolfPutting", "PuttingMarker", 0.48f, 0.3f, Sprite_Width * 0.2f, Sprite_Height * 0.1f, 90f, 0, 255, 0, 255);
					//Check if safe it is on the pin anticlockwise
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_One - 5).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4995f, 0.5005f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4995f, 0.5005f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_One - 4).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.499f, 0.501f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.499f, 0.501f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_One - 3).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4985f, 0.5015f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4985f, 0.5015f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_One - 2).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.498f, 0.502f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.498f, 0.502f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_One - 1).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4975f, 0.5025f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4975f, 0.5025f);
					}
					// Landing on the number checks no direction. After an 80 ms pause the position
					// is checked again: if it still matches, the pin drops and the required
					// direction flips; otherwise the dial resets.
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_One).ToString("F2"))
					{
						Script.Wait(80);
						if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_One).ToString("F2"))
						{
							Safe_Cracker[0].Pin_one = true;
							Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "TUMBLER_PIN_FALL", "SAFE_CRACK_SOUNDSET", 1);
							Safe_Cracker[0].DirectionRight = false;
						}
						else
						{
							Safe_Cracker[0].ResetSafe();
						}
					}
				}

				//Second Pin
				if (Safe_Cracker[0].Pin_one && !Safe_Cracker[0].Pin_two)
				{
					// Pin two mirrors pin one. The hints sit at N+5..N+1 and count only while
					// DirectionRight is false, so the number is approached from above with the
					// rotation falling.
					Function.Call(Hash.DRAW_SPRITE, "GolfPutting", "PuttingMarker", 0.52f, 0.3f, Sprite_Width * 0.2f, Sprite_Height * 0.1f, 270f, 0, 255, 0, 255);
					//Check if safe it is on the pin clockwise
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Two + 5).ToString("F2") && !Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4995f, 0.5005f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4995f, 0.5005f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Two + 4).ToString("F2") && !Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.499f, 0.501f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.499f, 0.501f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Two + 3).ToString("F2") && !Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4985f, 0.5015f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4985f, 0.5015f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Two + 2).ToString("F2") && !Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.498f, 0.502f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.498f, 0.502f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Two + 1).ToString("F2") && !Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4975f, 0.5025f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4975f, 0.5025f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Two).ToString("F2"))
					{
						Script.Wait(80);
						if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Two).ToString("F2"))
						{
							Safe_Cracker[0].Pin_two = true;
							Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "TUMBLER_PIN_FALL", "SAFE_CRACK_SOUNDSET", 1);
							// The third pin needs the rotation to rise again.
							Safe_Cracker[0].DirectionRight = true;
						}
						else
						{
							Safe_Cracker[0].ResetSafe();
						}
					}
				}

				//Third Pin
				if (Safe_Cracker[0].Pin_one && Safe_Cracker[0].Pin_two && !Safe_Cracker[0].Pin_three)
				{
					// Pin three repeats pin one's rules against Number_Three.
					Function.Call(Hash.DRAW_SPRITE, "GolfPutting", "PuttingMarker", 0.48f, 0.3f, Sprite_Width * 0.2f, Sprite_Height * 0.1f, 90f, 0, 255, 0, 255);
					//Check if safe it is on the pin anticlockwise
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Three - 5).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4995f, 0.5005f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4995f, 0.5005f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Three - 4).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.499f, 0.501f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.499f, 0.501f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Three - 3).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4985f, 0.5015f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4985f, 0.5015f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Three - 2).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.498f, 0.502f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.498f, 0.502f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Three - 1).ToString("F2") && Safe_Cracker[0].DirectionRight)
					{
						Dial_X = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4975f, 0.5025f);
						Dial_Y = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.4975f, 0.5025f);
					}
					if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Three).ToString("F2"))
					{
						Script.Wait(80);
						// If control 34 is still held after the pause, the dial resets to 0.
						// Number_Three is at least 10, so the recheck below then fails and the pin
						// stays closed. The player must stop on the number, not pass through it.
						if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 2, 34))
						{
							Safe_Cracker[0].ResetSafe();
						}
						if ((Safe_Cracker[0].Rotation / 3.6).ToString("F2") == (Safe_Cracker[0].Number_Three).ToString("F2"))
						{
							Safe_Cracker[0].Pin_three = true;
							Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "TUMBLER_PIN_FALL_FINAL", "SAFE_CRACK_SOUNDSET", 1);
							Safe_Cracker[0].DirectionRight = false;
							//Safe finally completed
							Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character, "mini@safe_cracking", "door_open_succeed_stand", 1f, 0.1f, 1000, 0, 0f, 1, 1, 1);
							Script.Wait(2400);

							Prop[] nearbyProps = World.GetNearbyProps(Game.Player.Character.Position, 2.0f);
							if (nearbyProps.Count() > 0)
							{
								for (int i = 0; i < nearbyProps.Count(); ++i)
								{
									if (nearbyProps[i].Model.Hash == Function.Call<int>(Hash.GET_HASH_KEY, "v_ilev_gangsafedoor") || nearbyProps[i].Model.Hash == -1346995970)
									{
										Game.Player.Character.FreezePosition = false;
										// Swings the door 90 degrees open. The pickup block or the
										// teardown at the top of OnTick turns it back by 90.
										nearbyProps[i].Rotation = new Vector3(nearbyProps[i].Rotation.X, nearbyProps[i].Rotation.Y, nearbyProps[i].Rotation.Z + 90.0f);
										Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "SAFE_DOOR_OPEN", "SAFE_CRACK_SOUNDSET", 1);
										// Moves the player 0.05 m back and 0.7 m down.
										Game.Player.Character.Position = Game.Player.Character.Position + (Game.Player.Character.ForwardVector * (-0.05f)) + (Game.Player.Character.UpVector * (-0.7f));
										Model model = new Model("prop_money_bag_01");
										// If the bag model is not in the image or not valid, no
										// bag is spawned and CashPickup stays null. The pickup
										// block then never fires, and the quit block is skipped
										// because Pin_three is set.
										model.Request(250);
										if (model.IsInCdImage && model.IsValid)
										{
											while (!model.IsLoaded)
											{
												Script.Wait(50);
											}
											// The bag appears 0.8 m in front of the player, 0.15 m
											// to the right and 0.4 m down.
											GTA.Prop entityCashHolder = World.CreateProp(model, Game.Player.Character.Position + (Game.Player.Character.ForwardVector * 0.8f) + (Game.Player.Character.RightVector * 0.15f) + (Game.Player.Character.UpVector * -0.40f), new Vector3(0.0f, 0.0f, 0.0f), false, false);
											Script.Wait(1000);
											Safe_Cracker[0].CashPickup = entityCashHolder;
										}
										model.MarkAsNoLongerNeeded();
										Game.Player.Character.FreezePosition = false;
										Function.Call((Hash)0xED7F7EFE9FABF340, true);
									}
								}
							}
							//Finish
							Safe_Cracker[0].Running = false;
						}
					}
				}
				//Draw the dial and the locks
				if (Safe_Cracker[0].Running)
				{
					// Draws the background, sets draw order 4, then draws the face rotated by the
					// negated angle, so rotation moves the face on screen.
					Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "Dial_BG", Dial_X, Dial_Y, Sprite_Width, Sprite_Height, 0f, 255, 255, 255, 255);
					Function.Call(Hash.SET_SCRIPT_GFX_DRAW_ORDER, 4);
					Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "Dial", Dial_X, Dial_Y, Sprite_Width * 0.5f, Sprite_Height * 0.5f, -Safe_Cracker[0].Rotation, 255, 255, 255, 255);

					// Chooses open or closed lock sprites from the pins already dropped.
					if (!Safe_Cracker[0].Pin_one && !Safe_Cracker[0].Pin_two && !Safe_Cracker[0].Pin_three)
					{
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_closed", 0.4f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_closed", 0.5f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_closed", 0.6f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
					}
					if (Safe_Cracker[0].Pin_one && !Safe_Cracker[0].Pin_two && !Safe_Cracker[0].Pin_three)
					{
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.4f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_closed", 0.5f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_closed", 0.6f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
					}
					if (Safe_Cracker[0].Pin_one && Safe_Cracker[0].Pin_two && !Safe_Cracker[0].Pin_three)
					{
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.4f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.5f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_closed", 0.6f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
					}
					if (Safe_Cracker[0].Pin_one && Safe_Cracker[0].Pin_two && Safe_Cracker[0].Pin_three)
					{
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.4f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.5f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
						Function.Call(Hash.DRAW_SPRITE, "MPSafeCracking", "lock_open", 0.6f, 0.8f, Sprite_Width * 0.2f, Sprite_Height * 0.2f, 0f, 255, 255, 255, 255);
					}
				}
				//rotate the dial with controls
				if (Function.Call<bool>(Hash.IS_CONTROL_JUST_PRESSED, 2, 34))
				{
					Safe_Cracker[0].RotateAntiClock();
					Safe_Cracker_Intervel = Game.GameTime;
				}

				if (Function.Call<bool>(Hash.IS_CONTROL_JUST_PRESSED, 2, 9))
				{
					Safe_Cracker[0].RotateClock();
					Safe_Cracker_Intervel = Game.GameTime;
				}

				//KEEP ROTATING WHILE A BUTTON IS HELD DOWN
				if (Safe_Cracker_Intervel < Game.GameTime - 250)
				{
					if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 2, 34))
					{
						Safe_Cracker[0].RotateAntiClock();
					}

					if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 2, 9))
					{
						Safe_Cracker[0].RotateClock();
					}
				}
			}
			//REMOVE CASHBAG
			if (Safe_Cracker.Count > 0)
			{
				if (!Safe_Cracker[0].Running)
				{
					if (Safe_Cracker[0].CashPickup != null)
					{
						//CHECK IF THE PLAYER IS WITHIN THE DISTANCE OF THE PROP
						float _ClosestDist = World.GetDistance(Game.Player.Character.Position, Safe_Cracker[0].CashPickup.Position);
						// The doors are gathered before the session is removed. After the 1.5 s
						// wait they are turned back by the 90 degrees added at completion.
						Prop[] nearbyProps = World.GetNearbyProps(Game.Player.Character.Position, 2.0f);
						// The player must come within 1.2 m of the bag.
						if (_ClosestDist < 1.2f)
						{
							Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET", 1);
							// Pays a random amount between MinCash and MaxCash.
							Game.Player.Money += Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, MinCash, MaxCash);
							(Safe_Cracker[0]).CashPickup.Delete();
							Safe_Cracker[0].RemoveSafeCracker();
							Safe_Cracker.RemoveAt(0);
							Script.Wait(1500);
							for (int i = 0; i < nearbyProps.Count(); ++i)
							{
								if (nearbyProps[i].Model.Hash == Function.Call<int>(Hash.GET_HASH_KEY, "v_ilev_gangsafedoor") || nearbyProps[i].Model.Hash == -1346995970)
								{
									nearbyProps[i].Rotation = new Vector3(nearbyProps[i].Rotation.X, nearbyProps[i].Rotation.Y, nearbyProps[i].Rotation.Z - 90.0f);
								}
							}
							// Starts the cooldown that OnKeyUp checks.
							Safe_Cracker_Time_of_Success = Game.GameTime;
						}
					}
				}
			}
			//REMOVE SAFECRACKER
			if (Safe_Cracker.Count > 0)
			{
				// Quitting is offered only before the third pin.
				if (!Safe_Cracker[0].Pin_three)
				{
					// Reads the disabled-control state, so these controls still register while
					// disabled.
					bool _KEYPRESS = Function.Call<bool>(Hash.IS_DISABLED_CONTROL_PRESSED, 2, 74);
					bool _KEYPRESS2 = Function.Call<bool>(Hash.IS_DISABLED_CONTROL_PRESSED, 2, 175);
					DisplayHelpTextThisFrame("select ~INPUT_FRONTEND_RIGHT~ to quit");
					// Either control quits, deletes any bag and releases the session.
					if (_KEYPRESS || (_KEYPRESS2 && !Safe_Cracker[0].Pin_three))
					{
						if (Safe_Cracker.Count > 0)
						{
							if (Safe_Cracker[0].CashPickup != null)
							{
								(Safe_Cracker[0].CashPickup).Delete();
							}
							Safe_Cracker[0].RemoveSafeCracker();
							Safe_Cracker.RemoveAt(0);
						}
					}
				}
			}
		}
	}

	//ON KEY UP - CONTROLS
	public void OnKeyUp(object o, KeyEventArgs e)
	{
		// Re-reads the ini on every key release, so edits to StartKey take effect at once; the
		// default is U.
		KeysData = ScriptSettings.Load("scripts//SafeCracker.ini");
		System.Windows.Forms.Keys StartKey = KeysData.GetValue<System.Windows.Forms.Keys>("settings", "StartKey", System.Windows.Forms.Keys.U);

		// The non-short-circuit | evaluates the control check even when the key matches.
		if (e.KeyCode == StartKey | Function.Call<bool>(Hash.IS_CONTROL_JUST_PRESSED, 2, 74))
		{
			//COOLDOWN AFTER A SAFE WAS CRACKED
			if (Safe_Cracker_Time_of_Success < Game.GameTime - Safe_Cracker_Cooldown)
			{
				//Safecracker Check
				if (Safe_Cracker.Count < 1)
				{
					//Check if player is near a "gangsafedoor" object
					Prop[] nearbyProps = World.GetNearbyProps(Game.Player.Character.Position, 2.9f);
					if (nearbyProps.Count() > 0)
					{
						//GET THE PROPS
						for (int i = 0; i < nearbyProps.Count(); ++i)
						{
							// Adds one session for each matching door within 2.9 m; the tick uses
							// only the first.
							if (nearbyProps[i].Model.Hash == Function.Call<int>(Hash.GET_HASH_KEY, "v_ilev_gangsafedoor") || nearbyProps[i].Model.Hash == -1346995970)
							{
								//START A SAFECRACKER USING THE CLASS
								Safe_Cracker.Add(new SafeCracker());
							}
						}
					}
				}
			}
		}
	}

	private void Startup()
	{
		//Firstly to clear the existing safes that I need to create, if player is too close or maybe has been created by default on the world
		for (int i = 0; LoadOptionalSafes && i < Safe_Locations.Count; i++)
		{
			//CLEAR THE OBJECTS
			Prop[] nearbyProps = World.GetNearbyProps(
			Safe_Locations[i], 2f);
			for (int a = 0; a < nearbyProps.Count(); ++a)
			{
				// Deletes door and body props of these two models within 2 m of each location
				// before new ones are created there.
				if (nearbyProps[a].Model.Hash == Function.Call<int>(Hash.GET_HASH_KEY, "v_ilev_gangsafedoor") ||
					nearbyProps[a].Model.Hash == Function.Call<int>(Hash.GET_HASH_KEY, "v_ilev_gangsafe"))
				{
					nearbyProps[a].Delete();
				}
			}
		}

		//LOAD THE OPTIONAL SAFES
		if (LoadOptionalSafes)
		{
			for (int i = 0; i < Safe_Locations.Count; i++)
			{
				Model modelBgObject = new Model("v_ilev_gangsafe");
				modelBgObject.Request(250);
				if (modelBgObject.IsInCdImage && modelBgObject.IsValid)
				{
					while (!modelBgObject.IsLoaded)
					{
						Script.Wait(50);
					}
					//Create the safes background
					GTA.Prop entityPropSafe = World.CreateProp(modelBgObject, new Vector3(Safe_Locations[i].X, Safe_Locations[i].Y, Safe_Locations[i].Z - 0.8f), new Vector3(0.0f, 0.0f, Safe_Rotations[i]), false, false);
					Function.Call(Hash.SET_ENTITY_LOAD_COLLISION_FLAG, entityPropSafe.Handle, true);
					//Set safe background as persistent
					entityPropSafe.IsPersistent = true;
					modelBgObject.MarkAsNoLongerNeeded();
					//Make the safe door
					Model modelFgObject = new Model("v_ilev_gangsafedoor");
					modelFgObject.Request(250);
					// A door is created only where its body was created.
					if (modelFgObject.IsInCdImage && modelFgObject.IsValid)
					{
						while (!modelFgObject.IsLoaded)
						{
							Script.Wait(50);
						}
						//safe door position
						GTA.Prop entityPropSafeDoor = World.CreateProp(modelFgObject, new Vector3(entityPropSafe.Position.X, entityPropSafe.Position.Y, entityPropSafe.Position.Z - 0.68f), new Vector3(0.0f, 0.0f, entityPropSafe.Heading), false, false);
						Function.Call(Hash.SET_ENTITY_LOAD_COLLISION_FLAG, entityPropSafeDoor.Handle, true);
						//Set safe door as persistent
						entityPropSafeDoor.IsPersistent = true;
						entityPropSafeDoor.HasCollision = true;
						modelFgObject.MarkAsNoLongerNeeded();
					}
				}
			}
		}
	}

	/// <summary>
	/// Formats the text as a STRING component and shows it through the native. OnTick calls this
	/// every tick while quitting is offered.
	/// </summary>
	private void DisplayHelpTextThisFrame(string text)
	{
		Function.Call(Hash._SET_TEXT_COMPONENT_FORMAT, "STRING");
		Function.Call(Hash._ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
		Function.Call(Hash._0x238FFE5C7B0498A6, 0, 0, 1, -1);
	}
}
