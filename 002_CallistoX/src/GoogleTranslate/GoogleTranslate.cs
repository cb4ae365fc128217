/*
 * These are plain data classes shaped like the translation service's JSON reply. Translator
 * deserializes the reply into Translation and reads responseData.translatedText. Because the types
 * are [Serializable], the JSON serializer maps their public fields by name.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Web;

namespace GoogleTranslate
{
	/// <summary>
	/// Represents the base class of JSON responses from google
	/// </summary>
	[Serializable]
	public class JSONResponse
	{
		public string responseDetails;
		
		public string responseStatus;
    }

	/// <summary>
	/// Represents the type of response property that contains the translated text
	/// </summary>
	[Serializable]
	public class TranslationResponseData
	{
		public string translatedText;
		
    }
	
	/// <summary>
	/// Represents a type of Google translation response
	/// </summary>
	[Serializable]
	public class Translation : JSONResponse
	{
		public TranslationResponseData responseData = new TranslationResponseData();
    }
}
