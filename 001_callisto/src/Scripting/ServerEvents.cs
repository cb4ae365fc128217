/*
 * Forwards server events to every loaded script by calling a named global JavaScript function with
 * that script's own wrappers. Most hooks walk a snapshot of ScriptManager.Scripts, reset
 * ScriptManager.PrintCounter before each call, and use GetUser to find the script's User wrapper,
 * skipping scripts where it is null. JavaScriptException is reported through ScriptManager.OnError
 * and other exceptions are swallowed inside the loop, so a failing script never stops the rest.
 * Bool hooks return false at the first script that vetoes; the Before hooks pass each script's
 * output to the next. OneSecondTick also hands SyncList results to callbacks, and OnCommand runs
 * script-management commands gated by CanScript.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jurassic;
using Jurassic.Library;
using ICallisto;
using callisto.Scripting.Objects;

namespace callisto.Scripting
{
	internal class ServerEvents
	{
		/// <summary>
		/// A loadscript file name containing any of these is ignored, so it cannot hold a directory
		/// separator, a ".." step or a space.
		/// </summary>
		private static string[] bad_chars = 
			new string[] { "..", "/", "\\", " " };
		
		/// <summary>
		/// Runs in a fixed order when scripting is on: first every queued SyncList result is
		/// delivered to its callback while the list is locked, then every script's onTimer is
		/// called.
		/// </summary>
		public static void OneSecondTick()
		{
			if (Settings.js_enabled)
			{
				lock (SyncList.List)
				{
					foreach (ISyncListItem item in SyncList.List)
					{
						// Results whose script is no longer loaded get no callback; they are
						// dropped by the Clear below.
						if (ScriptManager.Scripts.Find(
							(x) => x.ScriptName == item.ScriptName) != null)
						{
							if (item is ScribbleResult)
							{
								ScribbleResult result = (ScribbleResult)item;
								try {
									// Reset before every callback, so the counter covers that one
									// call and does not build up over the tick.
									ScriptManager.PrintCounter = 0;
									// The callback gets the result object and a success flag,
									// which is false when no data arrived.
									if (result.Data == null)
										result.Callback.Call(result, false);
									else
										result.Callback.Call(result, true);
								} catch (JavaScriptException e) {
									// Only script errors are reported; any other exception from
									// the callback is ignored and delivery goes on with the next
									// item.
									ScriptManager.OnError(
										result.ScriptName, e.Message, e.LineNumber);
								} catch { }
							}
							else if (item is HttpRequestResult)
							{
								HttpRequestResult result = (HttpRequestResult)item;
								try {
									ScriptManager.PrintCounter = 0;
									// Unlike the other result types, an empty string counts as
									// failure here as well as null.
									if (String.IsNullOrEmpty(result.Data))
										result.Callback.Call(result, false);
									else
										result.Callback.Call(result, true);
								} catch (JavaScriptException e) {
									ScriptManager.OnError(
										result.ScriptName, e.Message, e.LineNumber);
								} catch { }
							}
							else if (item is AvatarImage)
							{
								AvatarImage result = (AvatarImage)item;
								try {
									ScriptManager.PrintCounter = 0;
									if (result.Data == null)
										result.Callback.Call(result, false);
									else
										result.Callback.Call(result, true);
								} catch (JavaScriptException e) {
									ScriptManager.OnError(
										result.ScriptName, e.Message, e.LineNumber);
								} catch { }
							}
						}
					}

					// Clearing while the lock is still held empties the list after delivery,
					// including items skipped for unloaded scripts, so nothing is delivered twice.
					SyncList.List.Clear();
				}
			
				// Iterates over a copy of the list so that calls which change
				// ScriptManager.Scripts do not break this foreach.
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					try {
						script.JS.CallGlobalFunction("onTimer");
					} catch (JavaScriptException e) {
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					} catch { }
				}
			}
		}

		/// <summary>
		/// Returns false to reject the join. The user is registered with ScriptManager first, then
		/// a bad DNS name that is already resolved bans and rejects before any script is asked, and
		/// then each script's onJoinCheck can veto.
		/// </summary>
		public static bool OnJoinCheck(IUser userobj)
		{
			ScriptManager.AddUser(userobj);

			// If the name is not resolved yet, the bad-DNS check happens later in OnDnsReceived.
			if (DNSManager.DnsResolved(userobj.ExternalIP))
			{
				string dns = DNSManager.GetDns(userobj.ExternalIP);

				if (DNSManager.BadDns(dns))
				{
					BanManager.AddBan(userobj);
					return false;
				}
			}

			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);

					if (user != null)
						try
						{
							// A script that throws leaves the loop running and does not veto, so
							// an error counts as allowing the join.
							bool result = script.JS.CallGlobalFunction<bool>(
								"onJoinCheck", user);

							// The first false return rejects the join, and later scripts are not
							// consulted.
							if (!result)
								return false;
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}

			return true;
		}

		/// <summary>
		/// Only linked users are registered here; OnJoinCheck registers the users it checks itself.
		/// </summary>
		public static void OnJoin(IUser userobj)
		{
			if (userobj.IsLinked)
				ScriptManager.AddUser(userobj);

			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);

					if (user != null)
						try
						{
							script.JS.CallGlobalFunction("onJoin", user);
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}
		}

		/// <summary>
		/// Runs even when scripting is off. For each script it matches local users by external IP
		/// string; a bad DNS name bans and disconnects that user, and otherwise the script's
		/// onDnsReceived gets the user.
		/// </summary>
		public static void OnDnsReceived(DNSItem item)
		{
			CallistoScript[] scripts = ScriptManager.Scripts.ToArray();
			string str_ip = item.IP.ToString();

			foreach (CallistoScript script in scripts)
			{
				ScriptManager.PrintCounter = 0;
				// Walks local_users from the last index down to zero.
				for (int i = script.local_users.Count - 1; i > -1; i--)
					if (script.local_users[i].ExternalIp == str_ip)
					{
						// Checks the DNS name stored on the script's user, not a value taken from
						// the received item.
						if (DNSManager.BadDns(script.local_users[i].DNS))
						{
							try {
								// Ban and disconnect failures are swallowed, but the method still
								// returns below.
								BanManager.AddBan(script.local_users[i].parent);
								script.local_users[i].Disconnect();
							} catch { }
							// Leaves the whole method, so later scripts and later matching users
							// get no onDnsReceived for this event.
							return;
						}

						try
						{
							script.JS.CallGlobalFunction("onDnsReceived", script.local_users[i]);
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
					}
			}
		}

		/// <summary>
		/// Scripts are told about the leave before RemoveUser runs, so GetUser can still return the
		/// leaving user's wrapper.
		/// </summary>
		public static void OnPart(IUser userobj)
		{
			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);

					if (user != null)
						try
						{
							script.JS.CallGlobalFunction("onPart", user); 
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}

			// Runs whether or not scripting is enabled.
			ScriptManager.RemoveUser(userobj);
		}

		public static void OnTextReceived(IUser userobj, string text)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onTextReceived", user, text);
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Chains the text through the scripts: each onTextBefore receives the previous script's
		/// output. For example "hi" becomes "hi!" after script A, and script B gets "hi!". A null
		/// or empty return suppresses the message.
		/// </summary>
		public static string OnTextBefore(IUser userobj, string text)
		{
			if (!Settings.js_enabled)
				return text;

			string data = text;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						// If the call throws, data keeps the previous script's value and the chain
						// goes on.
						data = script.JS.CallGlobalFunction<string>(
							"onTextBefore", user, data);

						// Returns at once, so later scripts never see a message that has already
						// been suppressed.
						if (String.IsNullOrEmpty(data))
							return String.Empty;
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}

			return data;
		}

		/// <summary>
		/// Runs on the final text, with no way for scripts to change or block it.
		/// </summary>
		public static void OnTextAfter(IUser userobj, string text)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onTextAfter", user, text);
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		public static void OnEmoteReceived(IUser userobj, string text)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onEmoteReceived", user, text);
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Same chaining and suppression rules as OnTextBefore, applied to emotes through
		/// onEmoteBefore.
		/// </summary>
		public static string OnEmoteBefore(IUser userobj, string text)
		{
			if (!Settings.js_enabled)
				return text;

			string data = text;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						data = script.JS.CallGlobalFunction<string>(
							"onEmoteBefore", user, data);

						if (String.IsNullOrEmpty(data))
							return String.Empty;
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}

			return data;
		}

		public static void OnEmoteAfter(IUser userobj, string text)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onEmoteAfter", user, text);
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}
		
		/// <summary>
		/// Every script gets onCommand for every command, including the built-in ones. After that,
		/// users allowed by CanScript can run loadscript, killscript and listscripts.
		/// </summary>
		public static void OnCommand(
			IUser userobj, string command_text, IUser target, string args)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);
				// The target may resolve to null and is passed on as script null (Jurassic refuses a
				// .NET null argument). Only the sender has to be known to the script.
				callisto.Scripting.Objects.User user_target = script.GetUser(target);

				if (user != null)
					try
					{
						// The cast to object lets ?? put script null in place of a missing target
						// wrapper.
						script.JS.CallGlobalFunction(
							"onCommand", user, command_text, (object)user_target ?? Null.Value, args);
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}

			if (CanScript(userobj))
			{
				if (command_text.StartsWith("loadscript "))
				{
					// "loadscript " is 11 characters, so "loadscript foo.js" leaves "foo.js";
					// killscript cuts its name the same way.
					string filename = command_text.Substring(11);

					// Length above 3 with a ".js" ending needs at least one character before the
					// extension. The file is loaded from a folder named after itself, for example
					// Scripts\foo.js\foo.js under Settings.Path. The killscript branch passes its
					// name on without these checks.
					if (filename.Length > 3 && filename.EndsWith(".js"))
						if (bad_chars.Count(x => filename.Contains(x)) == 0)
							ScriptManager.Load(new System.IO.FileInfo(
								Settings.Path + @"Scripts\" + filename + @"\" + filename));
				}
				else if (command_text.StartsWith("killscript "))
					ScriptManager.Unload(command_text.Substring(11));
				else if (command_text == "listscripts")
					ScriptManager.ListScripts(userobj);
			}
		}

		/// <summary>
		/// Authorised users who are UserObjects get the three script-management commands as help
		/// lines first, and then every script's onHelp runs for the user.
		/// </summary>
		public static void OnHelp(IUser userobj)
		{
			if (!Settings.js_enabled)
				return;

			if (CanScript(userobj))
				if (userobj is UserObject)
				{
					((UserObject)userobj).SendPacket(ChatPacketHelpers.NoSuch(
						"#loadscript <filename>"));
					((UserObject)userobj).SendPacket(ChatPacketHelpers.NoSuch(
						"#killscript <filename>"));
					((UserObject)userobj).SendPacket(ChatPacketHelpers.NoSuch(
						"#listscripts"));
				}

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onHelp", user);
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Lets scripts veto an avatar through onAvatar; the first false rejects it and a script
		/// error counts as allowing it.
		/// </summary>
		public static bool OnAvatarReceived(IUser userobj)
		{
			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);

					if (user != null)
						try
						{
							bool result = script.JS.CallGlobalFunction<bool>(
								"onAvatar", user);

							if (!result)
								return false;
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}

			return true;
		}

		/// <summary>
		/// Same veto pattern as OnAvatarReceived, using onPersonalMessage with the message text.
		/// </summary>
		public static bool OnPersonalReceived(IUser userobj, string _msg)
		{
			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);

					if (user != null)
						try
						{
							bool result = script.JS.CallGlobalFunction<bool>(
								"onPersonalMessage", user, _msg);

							if (!result)
								return false;
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}

			return true;
		}

		public static void OnRejected(IUser userobj)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onRejected", user); 
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Same veto pattern, using onVroomJoinCheck.
		/// </summary>
		public static bool OnVroomJoinCheck(IUser userobj, ushort vroom)
		{
			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);

					if (user != null)
						try
						{
							// The vroom number is converted from ushort to int before it is passed
							// to the script.
							bool result = script.JS.CallGlobalFunction<bool>(
								"onVroomJoinCheck", user, (int)vroom);

							if (!result)
								return false;
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}

			return true;
		}

		public static void OnVroomJoin(IUser userobj)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onVroomJoin", user); 
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		public static void OnVroomPart(IUser userobj)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onVroomPart", user); 
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Tells scripts about a login attempt through onLoginAttempted.
		/// </summary>
		public static void OnLoginRequested(IUser userobj)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						// The second argument is true when the user's level is anything other than
						// NotLoggedIn after the attempt.
						script.JS.CallGlobalFunction("onLoginAttempted", user,
							(userobj.Level != AdminLevel.NotLoggedIn)); 
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Only the user and the file name reach onFileReceived; the MIME type is not passed.
		/// </summary>
		public static void OnFileReceived(IUser userobj, string filename, MimeMessage type)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onFileReceived", user, filename); 
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Scripts can veto through onFlood; the message itself is not passed to them.
		/// </summary>
		public static bool OnFlood(IUser userobj, ProtoMessage msg)
		{
			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);

					if (user != null)
						try
						{
							bool result = script.JS.CallGlobalFunction<bool>(
								"onFlood", user);

							if (!result)
								return false;
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}

			return true;
		}

		/// <summary>
		/// Both sender and target must have wrappers in a script, or that script is skipped. Each
		/// script gets a new PM wrapper around the same pm object.
		/// </summary>
		public static bool OnPM(IUser userobj, IUser target, PMObject pm)
		{
			if (Settings.js_enabled)
				foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
				{
					ScriptManager.PrintCounter = 0;
					callisto.Scripting.Objects.User user = script.GetUser(userobj);
					callisto.Scripting.Objects.User user_target = script.GetUser(target);

					if (user != null && user_target != null)
						try
						{
							// The PM is blocked when a script returns false or when pm's text is
							// empty after that script's call.
							if (!script.JS.CallGlobalFunction<bool>("onPM", user, user_target,
								new PM(script.JS.Object.InstancePrototype, pm)) ||
								String.IsNullOrEmpty(pm.GetText()))
								return false;
						}
						catch (JavaScriptException e)
						{
							ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
						}
						catch { }
				}

			return true;
		}

		/// <summary>
		/// Passes the sender and the raw text to each script's onBotPM.
		/// </summary>
		public static void OnBotPM(IUser userobj, string text)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				callisto.Scripting.Objects.User user = script.GetUser(userobj);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onBotPM", user, text); 
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Needs no user lookup, so every script is called. Each gets a new LinkedRoom built on its
		/// own engine's prototype, so a wrapper is never shared between scripts.
		/// </summary>
		public static void OnLinkJoin(ILink room)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;

				try
				{
					script.JS.CallGlobalFunction(
						"onLinkConnected",
						new LinkedRoom(script.JS.Object.InstancePrototype, room));
				}
				catch (JavaScriptException e)
				{
					ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
				}
				catch { }
			}
		}

		public static void OnLinkPart(ILink room)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;

				try
				{
					script.JS.CallGlobalFunction(
						"onLinkDisconnected",
						new LinkedRoom(script.JS.Object.InstancePrototype, room));
				}
				catch (JavaScriptException e)
				{
					ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
				}
				catch { }
			}
		}

		/// <summary>
		/// Same as OnLinkJoin, but calls onLinkError and also passes the error code as its enum
		/// name string.
		/// </summary>
		public static void OnLinkError(ILink room, LinkError code)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;

				try
				{
					script.JS.CallGlobalFunction(
						"onLinkError",
						new LinkedRoom(script.JS.Object.InstancePrototype, room),
						code.ToString());
				}
				catch (JavaScriptException e)
				{
					ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
				}
				catch { }
			}
		}

		/// <summary>
		/// Works like OnCommand, but sends commands to onLinkCommand and has no built-in command
		/// handling.
		/// </summary>
		public static void OnLinkCommand(
			IUser userobj, string command, IUser target, string args)
		{
			if (!Settings.js_enabled)
				return;

			foreach (CallistoScript script in ScriptManager.Scripts.ToArray())
			{
				ScriptManager.PrintCounter = 0;
				// The sender is looked up with the extra true argument, unlike the other hooks.
				callisto.Scripting.Objects.User user =
					script.GetUser(userobj, true);
				callisto.Scripting.Objects.User user_target =
					script.GetUser(target);

				if (user != null)
					try
					{
						script.JS.CallGlobalFunction("onLinkCommand",
							user, command, (object)user_target ?? Null.Value, args);
					}
					catch (JavaScriptException e)
					{
						ScriptManager.OnError(script.ScriptName, e.Message, e.LineNumber);
					}
					catch { }
			}
		}

		/// <summary>
		/// Maps Settings.script_level to the access rule for script commands: 1 to 3 set a minimum
		/// admin level, and 4 needs a localhost user whatever the level. Any other value allows no
		/// one.
		/// </summary>
		internal static bool CanScript(IUser userobj)
		{
			switch (Settings.script_level)
			{
				case 1: // modkey only
					return userobj.Level >= AdminLevel.Moderator;
				case 2: // supermod
					return userobj.Level >= AdminLevel.SuperModerator;
				case 3: // admin
					return userobj.Level >= AdminLevel.Administrator;
				case 4: // localhost only
					return userobj.IsLocalHost;
				default: // off
					return false;
			}
		}
	}
}
