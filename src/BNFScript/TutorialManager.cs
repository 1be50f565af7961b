/*
 * Loads a tutorial script from resources, turns each line into a command object and runs the
 * commands in order, one Update call at a time. A command whose Run returns false is retried on
 * the next call. When Run returns true the index advances, and unless step-by-step mode is on, the
 * next command runs in the same call. Commands reach back through the static Instance to change
 * the popup, the time scale and the step mode. Unload resets markers, the popup, the reward
 * override and the time scale.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace BNFScript
{
	public class TutorialManager
	{	
		List<Command> _commandsList;
		/// <summary>
		/// Index of the command to run next, or -1 when nothing is loaded or the script has ended.
		/// </summary>
		int currentCommand;
		TutorialPopup ui;
		bool doStepByStep;
		/// <summary>
		/// Last time scale a script set, so Unload knows whether it must restore 1.
		/// </summary>
		float lastTimeScale;

		/// <summary>
		/// Set by the most recently constructed manager and cleared by Destroy; commands call back
		/// through it.
		/// </summary>
		public static TutorialManager Instance = null;
		const string TUTORIAL_PATH = "TutorialScripts/";	

		public TutorialManager()
		{
			_commandsList = new List<Command>();
			Instance = this;
		}

		public void Destroy()
		{
			Instance = null;
		}

		/// <summary>
		/// Returns true while commands remain and false once the script is finished or empty; e.g.
		/// with step-by-step off and two commands that both finish, one call runs both and returns
		/// false.
		/// </summary>
		public bool Update(float dt)
		{
			if(currentCommand == -1)
			{
				return false;
			}		
				
			if(_commandsList[currentCommand].Run(dt))
			{
				currentCommand++;
				if( currentCommand >= _commandsList.Count)
				{
					currentCommand = -1;
					return false;
				}

				// Step-by-step mode leaves the next command for the next call; otherwise each
				// finished command leads straight into the next through a recursive call.
				if (doStepByStep)
				{
					return true;
				}
				else
				{
					// recursive instruction execution
					return Update(dt);
				}
			}
			
			return true;
		}

		public void LoadTutorial(string tutorialFileName)
		{
			// If no text asset exists at this path, scriptTex is null and reading .text throws.
			TextAsset scriptTex = Resources.Load (TUTORIAL_PATH + tutorialFileName) as TextAsset;
			Load(scriptTex.text);
		}

		void Load(string text)
		{
			// Unloading first means a new script never inherits commands, markers, the popup or
			// the time scale from the previous one.
			Unload();

			char[] separators = {'\n','\r'};
			// Removing empty entries drops blank lines and the gaps between CR and LF.
			string[] lines = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);

			foreach(string t in lines)
			{
				// Each line yields at most one command; an unknown first word logs an error and
				// yields an empty list.
				List<Command> token = Tokenizer(t);
				if(token.Count>0)
				_commandsList.AddRange(token);
			}

			currentCommand = _commandsList.Count > 0 ? 0 : -1;

			lastTimeScale = 1.0f;
		}

		public void Unload()
		{
			_commandsList.Clear();
			Game.Instance.ClearMarkers(); 
			currentCommand = -1;
			// Step-by-step mode is switched back on by every unload, so scripts run one command
			// per call unless they turn it off.
			doStepByStep = true;
			SetUIElement(null);
			Game.Instance.SetOverrideRewardName(null);
			if(lastTimeScale != 1.0f)
			{
				Game.Instance.SetTimeScale (1.0f);
				lastTimeScale = 1.0f;
			}
		}

		/// <summary>
		/// Fires the show trigger on the new popup's Animator. The old popup gets a hide trigger if
		/// it has an Animator and is destroyed if it does not. Passing null only retires the
		/// current popup.
		/// </summary>
		public void SetUIElement(TutorialPopup nextUI)
		{
			if(nextUI != null)
			{
				var nextAnimator = nextUI.GetComponent<Animator>();
				if(nextAnimator != null)
				{
					nextAnimator.SetTrigger("show");
				}
			}


			if(ui != null)
			{
				var prevAnimator = ui.GetComponent<Animator>();
				if(prevAnimator != null)
				{
					prevAnimator.SetTrigger("hide");
				}
				else
				{
					GameObject.Destroy(ui.gameObject);
				}
			}
			ui = nextUI;
		}

		public void EnableStepByStep(bool value)
		{
			doStepByStep = value;
		}

		public void SetTimeScale(float value)
		{
			lastTimeScale = value;
			Game.Instance.SetTimeScale(value);
		}

		/// <summary>
		/// These overloads pass straight through to the current popup, so a popup must be shown
		/// first.
		/// </summary>
		public void RunUICommand(string command)
		{
			ui.RunCommand(command);
		}

		public void RunUICommand(string command, string param)
		{
			ui.RunCommand(command,param);
		}

		public void RunUICommand(string command, string param1, string param2)
		{
			ui.RunCommand(command,param1,param2);
		}

		/// <summary>
		/// Splits on newlines and then on spaces and tabs, and picks a command class by the first
		/// word, handing it all the words to read by index; e.g. "wait until 2.5" becomes a
		/// WaitCommand with a 2.5 second timer.
		/// </summary>
		public List<Command> Tokenizer(string text)
		{
			List<Command> cList = new List<Command>();
			var newlines = new[] {'\n', '\r'};
			foreach(string cmd in text.Split(newlines, StringSplitOptions.RemoveEmptyEntries))
			{	
				string[] words = cmd.Split(new char[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
				// Lines of only whitespace split to nothing and are skipped.
				if(words.Length<1)
				continue;
				var firstWord = words[0];

				if(firstWord.Equals("wait"))
				{
					cList.Add(new WaitCommand(words));
				}
				else if(firstWord.Equals("call"))
				{
					cList.Add(new ActionCommand(words));
				}
				else if(firstWord.Equals("set_time_scale"))
				{
					cList.Add(new SetTimeScaleCommand(words));
				}
				else if(firstWord.Equals("show_ui"))
				{
					cList.Add(new ShowUICommand(words));
				}
				else if(firstWord.Equals("hide_ui"))
				{
					cList.Add(new HideUICommand(words));
				}
				else if(firstWord.Equals("ui_command"))
				{
					cList.Add(new UIActionCommand(words));
				}
				else if(firstWord.Equals("enable_step_by_step"))
				{
					cList.Add(new EnableStepByStepCommand(words));
				}
				else if(firstWord.Equals("spawn_section"))
				{
					cList.Add(new SpawnSectionCommand(words));
				}
				else if(firstWord.Equals("set_marker"))
				{
					cList.Add(new SetMarkerCommand(words));
				}
				else if(firstWord.Equals("lock_key"))
				{
					cList.Add(new LockCommand(words));
				}
				else if(firstWord.Equals("unlock_key"))
				{
					cList.Add(new UnlockCommand(words));
				}
				else
				{
					// An unrecognised command is logged and left out, and loading continues.
					Debug.LogError("wrong syntax cmd : " + cmd);
				}
			}

			return cList;
		}
	}
}
