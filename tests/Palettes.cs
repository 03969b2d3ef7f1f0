/*
 * Builds the palette tabs for each TabsType and checks the shared language table they draw from.
 * Both tests load "ru" first, so the table starts in a known state.
 */
using System.Drawing;
using ioman;
using SMathStudio;
using Xunit;

namespace Tests
{
	public class Palettes
	{
		[Fact]
		public void LanguageFileLoadsAndMissingFilesAreSkipped()
		{
			LangSelection.LoadLanguage("ru");
			// The entries checked below must still hold the text loaded for "ru" after this read.
			LangSelection.ReadLanguageFile(LangSelection.path + "lang\\Text_EN.txt");
			Assert.Equal("Арифметика", LangSelection.LanguageCanvas[22]);
			Assert.Equal("Булева", LangSelection.LanguageCanvas[192]);
			Assert.NotEqual("", LangSelection.LanguageCanvas[57]);
		}

		[Fact]
		public void EachPaletteKindBuildsItsKeysAndPaints()
		{
			LangSelection.LoadLanguage("ru");
			foreach (TabsType kind in new[] { TabsType.Number, TabsType.Matrix, TabsType.Symbols,
				TabsType.Functions, TabsType.Systems, TabsType.Boolean })
			{
				TabsControl tabs = new TabsControl(kind);
				Assert.True(tabs.Controls.Count > 0, kind.ToString());
				Assert.True(tabs.hght > 12, kind.ToString());
				// The drawing only has to finish without an exception.
				using (Bitmap bmp = new Bitmap(tabs.Width, tabs.Height))
					tabs.DrawToBitmap(bmp, new Rectangle(0, 0, tabs.Width, tabs.Height));
			}
		}
	}
}
