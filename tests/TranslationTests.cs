/*
 * Builds a button with a child Text label, gives it a TranslationComponent with a copy id, and
 * expects Check(true) to write that copy into the label. It runs in the in-process collection
 * because the game keeps its state in statics.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection(TestSetup.InProcess)]
public class TranslationTests
{
	[Fact]
	public void AButtonWhoseLabelIsAPlainTextShowsTheTranslatedCopy()
	{
		GameObject button = new GameObject("btnHelp");
		button.AddComponent<Button>();
		GameObject label = new GameObject("Text");
		label.transform.SetParent(button.transform);
		Text text = label.AddComponent<Text>();
		TranslationComponent translation = button.AddComponent<TranslationComponent>();
		translation.id = Data.copy.Ui_settings_btnHelp.id;

		translation.Check(true);

		Assert.Equal(Data.copy.Ui_settings_btnHelp.copy, text.text);
	}
}
