/*
 * Keeps one lazily created MC instance that the whole game shares. Through it, code reaches the
 * activity, world, options, tutorial and touch input, the debug switches, and helpers for logging,
 * sound, music and labels. Curr builds the instance under LockObj, so every thread gets the same
 * object. Nothing here sets the public references, so they stay null until other code assigns
 * them. Until Options is set, PlaySound and PlayMusic do nothing.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Minecolony.Entities;
using Minecolony.Entities.UI;

namespace Minecolony.Utils
{
	/// <summary>
	/// The game's shared state and services. Built on first use without engine work, since
	/// MainActivity touches it before base.OnCreate.
	/// </summary>
	public class MC
	{
		static MC curr;

		/// <summary>
		/// This lock is public, so any other code that holds it also blocks every read of Curr.
		/// </summary>
		public static object LockObj = new object();

		public static MC Curr
		{
			get
			{
				lock (LockObj)
				{
					if (curr == null)
					{
						curr = new MC();
					}
					return curr;
				}
			}
		}

		public Android.App.Activity Activity;
		public World World;
		public Options Options;
		public Tutorial Tutorial;
		public TouchScreenInput TouchScreen;

		public Dictionary<string, CCColor3B> LightColors = new Dictionary<string, CCColor3B>();

		/// <summary>
		/// Stored as a reciprocal so that dividing by the chunk width can be done as a multiply.
		/// </summary>
		public float DivisionByChunkWidth = 1f / GConst.ChunkWidth;

		/// <summary>Real seconds per game hour: a game day lasts 24 minutes.</summary>
		public float TimeScale = 60f;

		public bool ShowDebugInfo;
		public bool ShowDebugCollisions;
		public bool ShowDebugPathfinding;
		public bool ShowDebugActionButtons;

		public void LogException(Exception ex)
		{
			Android.Util.Log.Debug("Minecolony", ex.Message + " " + ex.StackTrace);
		}

		public void ShowException(Exception ex)
		{
			LogException(ex);
		}

		public void PlaySound(string name, float volume = 1)
		{
			if (Options != null && Options.SoundEffects)
			{
				// The effects volume is shared by all effects and set again before each one. It is
				// clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
				CCAudioEngine.SharedEngine.EffectsVolume = Math.Max(0, Math.Min(1, volume));
				CCAudioEngine.SharedEngine.PlayEffect(GConst.SoundsPath + name);
			}
		}

		public void PlayMusic(string name, float volume, bool loop)
		{
			if (Options != null && Options.Music)
			{
				CCAudioEngine.SharedEngine.BackgroundMusicVolume = volume;
				CCAudioEngine.SharedEngine.PlayBackgroundMusic(GConst.MusicPath + name, loop);
			}
		}

		public void StopMusic()
		{
			CCAudioEngine.SharedEngine.StopBackgroundMusic();
		}

		/// <summary>1 at the player, falling to 0 at 400 pixels away.</summary>
		public float GetVolumeRelatedToPlayer(CCPoint position)
		{
			var distance = CCPoint.Distance(position, World.Player.Node.Position);
			// For example, 100 pixels away gives 1 - 100/400 = 0.75, and 400 pixels or more gives
			// 0. World and its Player must already be set.
			return Math.Max(0, 1 - distance / 400f);
		}

		public CCLabel GetLabel(string text, float fontSize)
		{
			return new CCLabel(text, GConst.FontsPath + "arial", fontSize);
		}
	}
}
