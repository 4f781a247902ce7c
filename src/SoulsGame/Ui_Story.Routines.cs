/*
 * Runs a scripted story screen. Load, Reload and OnMessageData unpack a (ConfigEntry, Action)
 * pair, wrap the entry's Extras in an ItemCursor and restart one ProceedCoroutine. That coroutine
 * reads commands from ScriptRunner: string commands run as nested routines from RunRawRoutine, and
 * other values are laid out as clickable options by OptionLayoutEnumerator. The CanProceed flag is
 * shared state: option layout sets it, and message hiding and CommandEnumerator clear it.
 * CommandEnumerator splits a "name:args" string and either runs a matching routine or passes the
 * whole string to AudioPlayer.RunCmd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public partial class Ui_Story : Ui_Generic {
		public void Load(object createPara) {
			// The default tuple only supplies the target type. Item1 is the script whose Extras
			// become the command list, and Item2 is kept as ContinueAction.
			var h = UnityExtensions.CastTo(createPara, default((ConfigEntry, Action)));
			CurrentScript = h.Item1; ContinueAction = h.Item2;
			// The second argument is null here. OptionClickHandler.OnClick passes the running
			// ScriptRunner in that position instead.
			ItemCursor f = new ItemCursor(CurrentScript.Extras, null);
			ShowStoryCommand(f);
		}
		/// <summary>
		/// Stops the previous routine before starting a new one, so only one ProceedCoroutine reads
		/// ScriptRunner at a time. ShowStoryCommand and RestartOptions repeat these same steps.
		/// </summary>
		void RestartRoutine(ItemCursor pushCmd) {
			ScriptRunner = pushCmd;
			if (currentRoutine != null) {
				StopCoroutine(currentRoutine);
			}
			// The assignment inside the call stores the new routine, so the next restart can stop
			// it.
			StartCoroutine(currentRoutine = new ProceedCoroutine(0) { story = this });
		}
		void ShowStoryCommand(ItemCursor pushCmd) {
			ScriptRunner = pushCmd;
			if (currentRoutine != null) {
				StopCoroutine(currentRoutine);
			}
			StartCoroutine(currentRoutine = new ProceedCoroutine(0) { story = this });
		}
		void RestartOptions(ItemCursor pushCmd) {
			ScriptRunner = pushCmd;
			if (currentRoutine != null) {
				StopCoroutine(currentRoutine);
			}
			StartCoroutine(currentRoutine = new ProceedCoroutine(0) { story = this });
		}
		public void Reload(object createPara) {
			var h = UnityExtensions.CastTo(createPara, default((ConfigEntry, Action)));
			CurrentScript = h.Item1; ContinueAction = h.Item2;
			ItemCursor f = new ItemCursor(CurrentScript.Extras, null);
			RestartRoutine(f);
		}
		public void OnMessageData(object createPara) {
			var h = UnityExtensions.CastTo(createPara, default((ConfigEntry, Action)));
			CurrentScript = h.Item1; ContinueAction = h.Item2;
			ItemCursor f = new ItemCursor(CurrentScript.Extras, null);
			ShowStoryCommand(f);
		}
		protected void InitLayout() {
			ObjectUtil.SetActive(_charProto.gameObject, true);
			ObjectUtil.SetActive(_bg.gameObject, false);
			ObjectUtil.SetActive(_bgFade.gameObject, false);
			ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, false);
			ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, false);
			ObjectUtil.SetActive(_optionProto.gameObject, false);
			// 1.7777778 is the 16:9 ratio. A 2560x1080 screen (about 2.37) turns the patches on,
			// and 1024x768 (about 1.33) leaves them off. The loop starts at 1, so element 0 is
			// never changed here.
			if ((float)Screen.width / Screen.height >= 1.7777778f) {
				var patches = _screenPatch;
				for (int i = 1; i < patches.Length; i++) {
					ObjectUtil.SetActive(patches[i], true);
				}
			}
		}
		/// <summary>
		/// Reuses pooled option transforms by index and deactivates a reused one before returning
		/// it. An index past the pool makes a new active copy of _optionProto inside _optionFrame.
		/// For example, with two pooled items, index 2 creates a third one.
		/// </summary>
		RectTransform GetOptionItem(int index) {
			if (index < optionTransforms.Count) {
				var hh = optionTransforms[index];
				ObjectUtil.SetActive(hh.gameObject, false);
				return hh;
			}
			var ii = UnityEngine.Object.Instantiate(_optionProto, _optionFrame);
			ObjectUtil.SetActive(ii.gameObject, true);
			optionTransforms.Add(ii);
			// Grows OptionDataList in step with optionTransforms, so OptionLayoutEnumerator can
			// assign OptionDataList[index] without going out of range.
			OptionDataList.Add(null);
			return optionTransforms[optionTransforms.Count - 1];
		}
		IEnumerator ShowOptions(string[] cmdData) {
			return ClearCardsRoutine(cmdData);
		}
		void HideMessage(string[] cmdData) {
			ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, false);
			// Clearing CanProceed lets ProceedCoroutine stop polling and read the next command.
			CanProceed = false;
		}
		IEnumerator IdleRoutine() {
			return close();
		}
		void HideMessageNow(string[] cmdData) {
			ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, false);
			CanProceed = false;
		}

		/// <summary>
		/// Hand-written iterator for the main loop. State 0 reads the first command. Unity runs
		/// each yielded routine before resuming this one in state 1 or 2. A null command yields
		/// story.close() and then ends in state 4.
		/// </summary>
		private sealed class ProceedCoroutine : IEnumerator<object>, IEnumerator, IDisposable {
			private int state;
			private object current;
			public Ui_Story story;
			public ProceedCoroutine(int state) {
				this.state = state;
			}
			void IDisposable.Dispose() {
			}
			bool IEnumerator.MoveNext() {
				object cmd;
				switch (state) {
					case 0:
						state = -1;
						cmd = story.ScriptRunner.ReadCurrent();
						break;
					case 1:
					case 2:
					case 3:
						state = -1;
						// While CanProceed is true, the loop yields null and stays in state 3, so
						// it checks the flag once per frame.
						if (story.CanProceed) {
							current = null;
							state = 3;
							return true;
						}
						cmd = story.ScriptRunner.ReadCurrent();
						break;
					case 4:
						state = -1;
						return false;
					default:
						return false;
				}
				if (cmd != null) {
					if (cmd is string) {
						current = story.RunRawRoutine(cmd);
						state = 1;
					} else {
						// Any non-string command goes to option layout, which reads it as a
						// Dictionary<string, object>.
						current = new OptionLayoutEnumerator(0) { story = story, rawCmd = cmd };
						state = 2;
					}
					return true;
				}
				current = story.close();
				state = 4;
				return true;
			}
			object IEnumerator<object>.Current {
				get { return current; }
			}
			void IEnumerator.Reset() {
				throw new NotSupportedException();
			}
			object IEnumerator.Current {
				get { return current; }
			}
		}

		/// <summary>
		/// State 0 builds the options, state 1 computes the spacing, and state 2 places the options
		/// one at a time. State 3 enables clicks and sets CanProceed. State -3 marks that the list
		/// enumerator is live.
		/// </summary>
		private sealed class OptionLayoutEnumerator : IEnumerator<object>, IEnumerator, IDisposable {
			private int state;
			private object current;
			public object rawCmd;
			public Ui_Story story;
			private int index;
			private List<RectTransform> options;
			private float step;
			private List<RectTransform>.Enumerator enumerator;
			public OptionLayoutEnumerator(int state) {
				this.state = state;
			}
			void IDisposable.Dispose() {
				// Releases the list enumerator only in the states where it is open: -3 while
				// NextOption runs, or 2 while waiting between options.
				if (state == -3 || state == 2) {
					ReleaseEnumerator();
				}
			}
			bool IEnumerator.MoveNext() {
				try {
					switch (state) {
						case 0: {
								state = -1;
								index = 0;
								var dic = rawCmd as Dictionary<string, object>;
								options = new List<RectTransform>(8);
								// A key is shown only if the text right of '#' equals the text
								// left of it or passes AudioPlayer.CheckCmds. The
								// left part becomes the label.
								foreach (var keyValue in dic) {
									if (!UnityExtensions.IsEmpty(keyValue.Key)) {
										var leftMsg = UnityExtensions.SubstringBefore(keyValue.Key, '#');
										var ac = UnityExtensions.SubstringAfter(keyValue.Key, '#');
										if (ac == leftMsg || AudioPlayer.CheckCmds(ac, true)) {
											leftMsg = leftMsg.Replace("<player>", GameState.PlayerStats.rName);
											var optionTrans = story.GetOptionItem(index);
											optionTrans.GetComponent<Image>().raycastTarget = false;//防止按钮被鼠标事件悬停挡住
											UnityExtensions.GetText(optionTrans, "optionMsg").text = leftMsg;
											story.OptionDataList[index] = keyValue.Value as object[];
											// Parks the option far off-screen until NextOption
											// gives it its real position.
											optionTrans.anchoredPosition3D = new Vector3(0, 100000f);
											options.Add(optionTrans);
											++index;
										}
									}
								}
								current = null;
								state = 1;
								return true;
							}
						case 1: {
								state = -1;
								var bef = story._optionFrame.sizeDelta.y;
								// Splits the frame height into equal gaps. For example, a height
								// of 500 with 4 options gives a step of 100, and the options land
								// at y -100, -200, -300 and -400.
								step = bef / (options.Count + 1);//等分
								index = 0;
								enumerator = options.GetEnumerator();
								state = -3;
								return NextOption();
							}
						case 2:
							state = -3;
							return NextOption();
						case 3:
							state = -1;
							foreach (var optionTrans in options) {
								optionTrans.GetComponent<Image>().raycastTarget = true;
							}
							story.CanProceed = true;
							return false;
						default:
							return false;
					}
				} catch {
					((IDisposable)this).Dispose();
					throw;
				}
			}
			bool NextOption() {
				if (enumerator.MoveNext()) {
					var optionTrans = enumerator.Current;
					++index;
					optionTrans.anchoredPosition = new Vector2(0, -index * step);
					// Each option is placed, replays its tweens, and is followed by a 0.05 second
					// wait. After the last option there is a 0.5 second pause before clicks are
					// enabled.
					UnityExtensions.ReplayTweens(optionTrans.gameObject, false);
					current = new WaitForSeconds(0.05f);
					state = 2;
					return true;
				}
				ReleaseEnumerator();
				enumerator = default(List<RectTransform>.Enumerator);
				current = new WaitForSeconds(0.5f);
				state = 3;
				return true;
			}
			private void ReleaseEnumerator() {
				state = -1;
				enumerator.Dispose();
			}
			object IEnumerator<object>.Current {
				get { return current; }
			}
			void IEnumerator.Reset() {
				throw new NotSupportedException();
			}
			object IEnumerator.Current {
				get { return current; }
			}
		}

		/// <summary>
		/// Show schedules OnClick after 0.3 seconds. It caches the delegate in clickAction, so
		/// later calls reuse the same instance.
		/// </summary>
		private sealed class OptionClickHandler {
			public RectTransform optionTrans;
			public object[] optionData;
			public Ui_Story owner;
			public Action clickAction;
			internal void Show() {
				UnityExtensions.DelaySeconds(0.3f, clickAction ?? (clickAction = OnClick));
			}
			internal void OnClick() {
				ObjectUtil.SetActive(optionTrans.gameObject, false);
				// Builds a cursor over the option's data, with the current ScriptRunner as the
				// second argument, then restarts the loop through ShowStoryCommand.
				ItemCursor a = new ItemCursor(optionData, owner.ScriptRunner);
				owner.ShowStoryCommand(a);
			}
		}

		/// <summary>
		/// State 0 dispatches the command. States 1 to 8 mean a nested routine has finished, so the
		/// enumerator ends. State 9 rechecks WaitForReward each time it resumes.
		/// </summary>
		private sealed class CommandEnumerator : IEnumerator<object>, IEnumerator, IDisposable {
			private int state3;
			private object current3;
			public object rawCmd;
			public Ui_Story story3;
			private string command;
			public CommandEnumerator(int state) {
				state3 = state;
			}
			void IDisposable.Dispose() {
			}
			bool IEnumerator.MoveNext() {
				switch (state3) {
					case 0:
						state3 = -1;
						return Begin();
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					case 7:
					case 8:
						state3 = -1;
						return false;
					case 9:
						state3 = -1;
						return WaitForReward();
					default:
						return false;
				}
			}
			bool Begin() {
				command = rawCmd as string;
				var cmd = UnityExtensions.SubstringBefore(command, ':');
				// Collapses runs of spaces. For example, five spaces become two after the first
				// replace, and then one after the last replace.
				var txtWithoutPara = UnityExtensions.SubstringAfter(command, ':').Replace("    ", " ").Replace("   ", " ").Replace("  ", " ");
				var itemAry = UnityExtensions.SplitTrimmed(txtWithoutPara, ' ');
				switch (cmd) {
					case "charOut"://立绘出场动画
						return Yield(story3.ClearCardsRoutine(itemAry), 2);
					case "charAni":
						return Yield(story3.CommandRoutine(itemAry), 3);
					case "msg":
						// For "msg:Alice happy@Hello there", '@' is at index 11, so pram becomes
						// ["Alice", "happy", "Hello there"]. The text after '@' keeps its spaces.
						var cIndex = txtWithoutPara.IndexOf('@');
						if (cIndex == -1) {
							return Yield(story3.HideCoroutine(itemAry), 4);
						}
						var pram = new string[3];
						UnityExtensions.SplitTrimmed(txtWithoutPara.Substring(0, cIndex), ' ').CopyTo(pram, 0);
						pram[2] = txtWithoutPara.Substring(cIndex + 1);
						return Yield(story3.HideCoroutine(pram), 5);
					case "msgHide":
						story3.HideMessageNow(itemAry);
						return false;
					case "bg":
						return Yield(story3.BackgroundRoutine(itemAry), 6);
					case "maskTween":
						return Yield(story3.play_talk(itemAry), 7);
					case "wait":
						return Yield(story3.play_msg(itemAry), 8);
					case "stay":
						story3.HandleTalkCommand(itemAry);
						return false;
					case "return":
						story3.HandleOptionCommand(itemAry);
						return false;
					case "char":
						return Yield(story3.ScreenRoutine(itemAry), 1);
					default:
						// This checks the first argument, not the command name.
						if (itemAry[0] == "msgBox") {
							return WaitForReward();
						}
						return Finish();
				}
			}
			bool WaitForReward() {
				// While the cached reward object is non-null, the enumerator yields null and stays
				// in state 9. Once it becomes null, Finish runs.
				if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._reward.loaded) != null) {
					return Yield(null, 9);
				}
				return Finish();
			}
			/// <summary>
			/// Any command not matched above is handed whole to AudioPlayer.RunCmd.
			/// </summary>
			bool Finish() {
				AudioPlayer.RunCmd(command);
				// Clearing CanProceed lets ProceedCoroutine read the next command.
				story3.CanProceed = false;
				return false;
			}
			/// <summary>
			/// Stores the value Unity will receive and the state to resume in, and always reports
			/// that there is more to run.
			/// </summary>
			bool Yield(object value, int nextState) {
				current3 = value;
				state3 = nextState;
				return true;
			}
			object IEnumerator<object>.Current {
				get { return current3; }
			}
			void IEnumerator.Reset() {
				throw new NotSupportedException();
			}
			object IEnumerator.Current {
				get { return current3; }
			}
		}
	}
}
