/*
 * Parses the card skill's packed string fields on first use and caches the results: the
 * description, sound cues, cast types, extra data and command rows. All the FxSlot getters share
 * one _fxData cache. Whichever getter runs first picks the loader that fills it, and later getters
 * only index into that array. GetCommandShifted and BuildCommandTableLast also share _cmds, so the
 * first one called sets the row layout that both return. ResolveDescriptionShifted pairs a
 * localized description line with the command row at the same index and passes both to a formatter
 * that the caller supplies.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SoulsGame
{
	public partial class Json_CardSkill
	{
		/// <summary>
		/// Part 0 of the split description is the template. The part at index, or the last part
		/// when ReadOr falls back, is split into arguments. The formatter turns those arguments and
		/// the command's string rows into the values that fill the template.
		/// </summary>
		public string ResolveDescriptionShifted(int index, Func<string[], string[][], object[]> formatter)
		{
			string[] parts = UnityExtensions.Split2(UnityExtensions.Localize(this.desc), '\uFF8B');
			string fallback = parts[parts.Length - 1];
			string line = UnityExtensions.ReadOr<string>(parts, index, fallback);
			string[] args = line.Split(new char[]
			{
				'\uFFDA'
			});
			System.ValueTuple<object[], string[][]> command = this.GetCommandShifted(index);
			return UnityExtensions.FormatWith<object>(parts[0], formatter.Invoke(args, command.Item2));
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot8()
		{
			// The loader runs only while _fxData is null. After that, this returns entry 8 of
			// whatever array the first loader stored.
			if (this._fxData == null)
			{
				this.LoadFxData();
			}
			return this._fxData[8];
		}

		[SpecialName]
		public System.ValueTuple<bool, string[], string[], string[]> SoundCues()
		{
			if (!this._sndData.Item1)
			{
				if (UnityExtensions.HasText(this.snd))
				{
					string[] entries = UnityExtensions.Split2(this.snd, '\uFFD1');
					// Entry 0 of the split is skipped. Each later entry is one cue definition
					// holding a key and a value.
					for (int i = 1; i < entries.Length; i++)
					{
						string entry = entries[i];
						string key = UnityExtensions.SubstringBefore(entry, '\uFFDB');
						string value = UnityExtensions.SubstringAfter(entry, '\uFFE0');
						string[] clips;
						// When the value holds the marker, the count after the separator sizes the
						// clips array. If TryParse fails, count stays 0 and clips is empty.
						if (value.IndexOf('\uFFC6') != -1)
						{
							string prefix = UnityExtensions.SubstringBefore(value, '\uFFDE');
							int count;
							int.TryParse(UnityExtensions.SubstringAfter(value, '\u0019'), out count);
							clips = new string[count];
							for (int x = 1; x <= count; x++)
							{
								clips[x - 1] = string.Format("d", prefix, x);
							}
						}
						else
						{
							// Without the marker, the clip list is cut from the whole entry, not
							// from value.
							clips = UnityExtensions.SubstringAfter(entry, '6').Split(new char[]
							{
								'k'
							});
						}
						// Keys other than these cases are ignored. A later entry with the same key
						// replaces the earlier clips.
						switch (key)
						{
						case "treasure":
							this._sndData.Item2 = clips;
							break;
						case "":
							this._sndData.Item3 = clips;
							break;
						case "wild":
							this._sndData.Item4 = clips;
							break;
						}
					}
				}
				this._sndData.Item1 = false;
			}
			return this._sndData;
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot1()
		{
			if (this._fxData == null)
			{
				this.LoadFxDataC();
			}
			return this._fxData[1];
		}

		[SpecialName]
		public string[] CastTypeParts2()
		{
			// The split result is stored on first call, so every later caller gets the same array
			// instance.
			if (this._castTypeData == null)
			{
				this._castTypeData = UnityExtensions.Split2(this.castType, '\uFFC1');
			}
			return this._castTypeData;
		}

		[SpecialName]
		public Game_CardSkill WaveSkill()
		{
			// With no cast types there is nothing to convert, so this returns null.
			if (UnityExtensions.IsEmpty<string>(this.CastTypeParts()))
			{
				return null;
			}
			return UnityExtensions.ParseAs<Game_CardSkill>(this.ParseCastTypes()[0], "wave", true);
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot4()
		{
			if (this._fxData == null)
			{
				this.LoadFxDataAlt();
			}
			return this._fxData[4];
		}

		public System.ValueTuple<object[], string[][]> GetCommandShifted(int index = -1)
		{
			// Without data rows there is nothing to index, so both tuple items are null.
			if (this.data == null || this.data.Length < 1)
			{
				return new System.ValueTuple<object[], string[][]>(null, null);
			}
			// The default of -1 selects row 1.
			if (index == -1)
			{
				index = 1;
			}
			// Every row is parsed on this first call. BuildCommandTableLast reads the same cache,
			// so the method that runs first decides how rows are split.
			if (this._cmds == null)
			{
				this._cmds = new System.ValueTuple<object[], string[][]>[this.data.Length];
				for (int i = 0; i < this.data.Length; i++)
				{
					// Field 1 of each row supplies the SkillParam values. Fields from position 1
					// upward are split again into string arrays at matching positions.
					string[] array = UnityExtensions.Split2(this.data[i], '0');
					string[][] array2 = new string[array.Length][];
					for (int j = 1; j < array.Length; j++)
					{
						array2[j] = UnityExtensions.Split2(array[j], '\b');
					}
					this._cmds[i] = new System.ValueTuple<object[], string[][]>(UnityExtensions.ParseParams<SkillParam>(array[1]), array2);
				}
			}
			// ClampIndex gets the bounds 0 and data.Length - 1 before the cached row is read.
			index = UnityExtensions.ClampIndex(index, 0, this.data.Length - 1);
			return this._cmds[index];
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot5()
		{
			if (this._fxData == null)
			{
				this.LoadFxDataAlt();
			}
			return this._fxData[5];
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot1Alt()
		{
			if (this._fxData == null)
			{
				this.LoadFxDataD();
			}
			return this._fxData[1];
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot5Alt()
		{
			if (this._fxData == null)
			{
				this.LoadFxDataB();
			}
			return this._fxData[5];
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot0Alt()
		{
			if (this._fxData == null)
			{
				this.LoadFxDataE();
			}
			return this._fxData[0];
		}

		[SpecialName]
		public string[] ExtraDataParts()
		{
			// The field stays null while exData has no text, so callers can receive null.
			if (this._exData == null && UnityExtensions.HasText(this.exData))
			{
				this._exData = UnityExtensions.Split2(this.exData, '\uFFB3');
			}
			return this._exData;
		}

		public System.ValueTuple<object[], string[][]> BuildCommandTableLast(int index = -1)
		{
			if (this.data == null || this.data.Length < 1)
			{
				return new System.ValueTuple<object[], string[][]>(null, null);
			}
			if (index == -1)
			{
				index = 1;
			}
			if (this._cmds == null)
			{
				this._cmds = new System.ValueTuple<object[], string[][]>[this.data.Length];
				// Rows are parsed starting at 1, so _cmds[0] keeps its default tuple when this
				// method builds the cache.
				for (int i = 1; i < this.data.Length; i++)
				{
					// Here field 0 holds the parameters, and every field, including field 0, is
					// split again into strings.
					string[] array = UnityExtensions.Split2(this.data[i], '\uFFB3');
					string[][] array2 = new string[array.Length][];
					for (int j = 0; j < array.Length; j++)
					{
						array2[j] = UnityExtensions.Split2(array[j], '\uFF99');
					}
					this._cmds[i] = new System.ValueTuple<object[], string[][]>(UnityExtensions.ParseParams<SkillParam>(array[0]), array2);
				}
			}
			index = UnityExtensions.ClampIndex(index, 0, this.data.Length - 1);
			return this._cmds[index];
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot0Beta()
		{
			if (this._fxData == null)
			{
				this.InitFxDataSeven();
			}
			return this._fxData[0];
		}

		[SpecialName]
		public System.ValueTuple<string, string, string, int, int, int, bool, System.ValueTuple<bool, Color>> FxSlot4Beta()
		{
			if (this._fxData == null)
			{
				this.LoadFxDataC();
			}
			return this._fxData[4];
		}
	}
}
