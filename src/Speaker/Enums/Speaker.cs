/*
 * State lists the states a speaker can be in, and VoiceType lists the speech engines, with OneCore
 * marked obsolete.
 */
using System;

namespace Speaker.Enums {
	public enum State {
		Waiting,

		Paused,

		Speaking,

		Error
	}

	public enum VoiceType {
		SAPI5,


		[Obsolete("This engine is no longer available")]
		OneCore,

		AmazonPolly,

		Google,

		Watson,


		MicrosoftAzure,


		AcapelaCloud,


		CereVoiceCloud,


		UberDuck,


		TtsMonster,
	}
}
