/*
 * Sends one text at a time to the Google translation service on a background thread and delivers
 * the result to the room user who sent it. The public Translate turns the language values into
 * service codes through GoogleTranslateCodeAttribute, packs everything into TranslationRequest,
 * whose ToString is the request address, and starts the worker. The worker reads the JSON reply,
 * deserializes it into Translation, finds the user again by name and passes the decoded text to
 * that user's SendText. The shared busy flag makes calls that arrive during a request return at
 * once.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Net;
using System.Threading;
using System.Runtime.Serialization.Json;
using System.Web;

namespace CallistoX
{
	/// <summary>
	/// Provides the ability to translate strings
	/// </summary>
	internal static class Translator
	{
		private static bool busy = false;
		private static Thread thread;

		/// <summary>
		/// Translates a string from one language to another
		/// </summary>
		/// <param name="userobj">IUser object</param>
		/// <param name="text">Text to translate</param>
		/// <param name="from">From language</param>
		/// <param name="to">To language</param>
		/// <returns></returns>
		public static void Translate(ICallisto.IUser userobj, string text, TranslatorLanguages from, TranslatorLanguages to)
		{
			// A request made while another is running is dropped, not queued, so that message is
			// never translated.
			if (busy)
			{
				return;
			}

			busy = true;
			thread = new Thread(new ParameterizedThreadStart(Translate));
			// Only the user's name is kept, not the object, so the worker looks the user up again
			// once the reply arrives.
			TranslationRequest translationRequest = new TranslationRequest() { Vroom = userobj.Vroom, Name = userobj.Name, Text = text, From = from.ToGoogleCodeString(), To = to.ToGoogleCodeString() };
			thread.Start(translationRequest);
		}

		/// <summary>
		/// Translates a string from one language to another
		/// </summary>
		/// <param name="args">TranslationRequest object</param>
		private static void Translate(Object args)
		{
			// The caller sets busy before starting this worker, which clears it at the end whether
			// the request succeeds or throws, because the catch swallows every exception.
			WebResponse response = null;

			try
			{
				TranslationRequest translationRequest = args as TranslationRequest;

				WebRequest request = WebRequest.Create(translationRequest.ToString());
				response = request.GetResponse();
	
				Stream stream = response.GetResponseStream();            
				StreamReader reader = new StreamReader(stream, Encoding.UTF8);
				string json = reader.ReadToEnd();
				reader.Close();

				stream.Flush();
				stream.Close();

				response.Close();

				GoogleTranslate.Translation translation = Deserialize<GoogleTranslate.Translation>(json);
				ICallisto.IUser target = Callisto.FindUser(translationRequest.Name);

				// If the user is no longer found, the translation is discarded, and an empty
				// translation is never sent.
				if (target is ICallisto.IUser)
				{
					// HTML decoding turns entity-encoded characters in the reply back into plain
					// characters.
					string s = HttpUtility.HtmlDecode(translation.responseData.translatedText);

					if (s.Length > 0)
					{
						target.SendText(s);
					}
				}
			}
			catch (Exception) { if (response != null) response.Close(); }
			busy = false;
		}

		/// <summary>
		/// Deserializes a json string to object
		/// </summary>
		/// <param name="json">JSON string</param>
		/// <returns>Translation object</returns>
		private static GoogleTranslate.Translation Deserialize<T>(string json)
		{
			GoogleTranslate.Translation obj = Activator.CreateInstance<GoogleTranslate.Translation>();
			MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json));

			DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
			obj = (GoogleTranslate.Translation)serializer.ReadObject(stream);

			stream.Close();

			return obj;
		}

		/// <summary>
		/// Extension method to translate values to Google language codes
		/// </summary>
		/// <param name="value">Language value to convert</param>
		/// <returns>Language string</returns>
		private static string ToGoogleCodeString(this TranslatorLanguages value)
		{
			// The enum member is found by name through reflection, and the code comes from its
			// first GoogleTranslateCodeAttribute; a member without one yields null.
			Type type = value.GetType();
			FieldInfo fieldInfo = type.GetField(value.ToString());
			GoogleTranslateCodeAttribute[] attributes = fieldInfo.GetCustomAttributes(typeof(GoogleTranslateCodeAttribute), false) as GoogleTranslateCodeAttribute[];

			if (attributes.Length > 0)
			{
				return attributes[0].Value;
			}

			return null;
		}
	}

	/// <summary>
	/// The request for one translation; its ToString is the request address
	/// </summary>
	internal class TranslationRequest
	{
		public int Vroom { get; set; }
		public string Name { get; set; }
		public string Text { get; set; }
		public string From { get; set; }
		public string To { get; set; }

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append("http://ajax.googleapis.com/ajax/services/language/translate?v=1.0&q=");
			// The text is percent-escaped so spaces and symbols survive in the query, and langpair
			// joins the two codes with a vertical bar.
			builder.Append(Uri.EscapeDataString(Text));
			builder.Append("&langpair=");
			builder.Append(this.From + "|" + this.To);
			
			return builder.ToString();
		}
	}

	/// <summary>
	/// Google Translate Code Attribute
	/// </summary>
	internal class GoogleTranslateCodeAttribute : Attribute
	{
		private string value;

		public GoogleTranslateCodeAttribute(string value)
		{
			this.value = value;
		}

		/// <summary>
		/// Gets the value
		/// </summary>
		public string Value { get { return this.value; } }
	}
}
