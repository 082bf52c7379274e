/*
 * Operations a speech engine offers: listing voices, speaking, stopping and idle checks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

internal interface ISpeechEngine {

	Task<List<VoiceProfile2>> GetVoicesAsync();

	void Stop();

	void Speak(SpeechItem item);

	bool IsIdle();

}
