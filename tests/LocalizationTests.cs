/*
 * Checks that GetLocalization, after one frame, sets the Text or SuperTextMesh on its own object
 * to the term named by m_stringTableID. The banner case expects the ID's surrounding spaces and
 * line break to be ignored and both text properties to be set, and an unknown term to give
 * "ERROR!".
 */
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
	public LocalizationTests() { Engine.Reset(); }

	// GetLocalization sets a Text's and a SuperTextMesh's text from the language source; a missing term gives "ERROR!"
	[Fact]
	public void TextsTakeTheirTermsFromTheLanguageSource()
	{
		GameObject label = new GameObject("Label");
		Text text = label.AddComponent<Text>();
		label.AddComponent<GetLocalization>().m_stringTableID = "CONSUMABLE_HEALPARTY";
		GameObject banner = new GameObject("Banner");
		SuperTextMesh mesh = banner.AddComponent<SuperTextMesh>();
		banner.AddComponent<GetLocalization>().m_stringTableID = " ACTIVE_CAPS\n";
		GameObject broken = new GameObject("Broken");
		Text missing = broken.AddComponent<Text>();
		broken.AddComponent<GetLocalization>().m_stringTableID = "NO_SUCH_TERM";
		Engine.Frame();

		Assert.Equal("Heal Party", text.text);
		Assert.Equal("ACTIVE", mesh.text);
		Assert.Equal("ACTIVE", mesh.Text);
		Assert.Equal("ERROR!", missing.text);
	}
}
