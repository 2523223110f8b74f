/*
 * Steps through an array of subtitle keys with a cursor and returns each one localized through
 * Dir.t. The cursor starts at -1, GetFirstSubtitle sets it to 0, and next and previous move it one
 * step, returning null at either end.
 */
using UnityEngine;

public class SubtitlesContainer : MonoBehaviour {

	public string[] subtitles;

	int lastRetrievedSubtitleIdx = -1;

	public void ResetSubtitles() {
		this.lastRetrievedSubtitleIdx = -1;
	}

	public string GetFirstSubtitle() {
		if(subtitles.Length > 0) {
			this.lastRetrievedSubtitleIdx = 0;
			return Dir.t.Localize(subtitles[0]);
		} else {
			return null;
		}
	}

	public bool HasMoreSubtitles() {
		if(subtitles.Length == 0) {
			return false;
		} else {
			// With three subtitles, more remain while the cursor is below 2.
			return this.lastRetrievedSubtitleIdx < subtitles.Length - 1;
		}
	}

	public string GetNextSubtitle() {
		if(HasMoreSubtitles()) {
			this.lastRetrievedSubtitleIdx++;
			return Dir.t.Localize(subtitles[this.lastRetrievedSubtitleIdx]);
		} else {
			return null;
		}
	}

	public bool HasPreviousSubtitle() {
		return this.lastRetrievedSubtitleIdx > 0;
	}

	public string GetPreviousSubtitle() {
		if(this.lastRetrievedSubtitleIdx > 0) {
			this.lastRetrievedSubtitleIdx--;
			return Dir.t.Localize(subtitles[this.lastRetrievedSubtitleIdx]);
		} else {
			return null;
		}
	}

}
