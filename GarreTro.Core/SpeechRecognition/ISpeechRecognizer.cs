/*
 * Speech recognition contract: support status and observable streams for keyword spotting,
 * single-phrase and continuous dictation, and listening status.
 */
using System;

namespace GarreTro.Core.SpeechRecognition {

    public enum SpeechRecognizerStatus {
        NotSupported,
        PermissionDenied,
        Disabled,
        Available
    }

    public interface ISpeechRecognizer {
        bool IsSupported { get; }
        IObservable<string> ListenForFirstKeyword(params string[] keywords);
        IObservable<string> ListenUntilPause();
        IObservable<string> ContinuousDictation();
        IObservable<bool> WhenListeningStatusChanged();
    }
}
