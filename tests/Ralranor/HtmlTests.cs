/*
 * Builds HTML from the table, row, text and font types and compares the exact markup, including
 * the double spaces written around each attribute. A small configuration class supplies the body
 * and font attributes that ToHtml asks for, and every test passes the same instance of it.
 */
using System.Data;
using System.Drawing;
using Ralranor.Text.Html;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class HtmlTests
	{
		/// <summary>The caller's configuration: plain body and font attributes.</summary>
		private class Config : IHtmlBuilderConfiguration
		{
			public string GetBodyAttributes() { return "bgcolor=\"#FFFFFF\""; }
			public string GetFontAttributes(string face, int size) { return "face=\"" + face + "\" size=\"" + size + "\""; }
			/// <summary>
			/// Appends the colour to the face and size attributes, with the ARGB value turned into
			/// hex by HtmlHelper.Convert.
			/// </summary>
			public string GetFontAttributes(string face, int size, int argb)
			{
				return GetFontAttributes(face, size) + " color=\"#" + HtmlHelper.Convert(Color.FromArgb(argb)) + "\"";
			}
		}

		/// <summary>
		/// It holds no state, so all tests can share it.
		/// </summary>
		private static readonly Config config = new Config();

		[Fact]
		public void DocumentWithTableOfRowsAndCellsGivesExpectedHtml()
		{
			// The columns are of type object, so the inserted TD objects are kept as they are,
			// unlike the string column in a later test.
			HtmlDataTable dt = new HtmlDataTable();
			dt.Columns.Add("a", typeof(object));
			dt.Columns.Add("b", typeof(object));
			// A width of 80 comes out as 80%, and rules and frame without arguments come out as
			// none and border in the expected string.
			dt.TableAttributes.border = new border(2);
			dt.TableAttributes.width = new width(80);
			dt.TableAttributes.rules = new rules();
			dt.TableAttributes.frame = new frame();

			TD cell = new TD();
			cell.align = new align(TextAlignment.left);
			cell.valign = new valign();
			// sizeTypes.None drops the percent sign, which gives width="50".
			cell.width = new width(50, sizeTypes.None);
			// Red 255, green 0 and blue 16 are written as #FF0010.
			cell.bgColor = Color.FromArgb(255, 0, 16);
			cell.NoRap = true;
			HtmlRowBuilder row = new HtmlRowBuilder();
			// One set of cell settings serves both texts, which gives the two identical tags held
			// in td below.
			row.CreateRow(cell, "x", "y");
			dt.InsertRow(row);

			// The document puts a link style block before the html element, and its default link
			// colours are 000000.
			HtmlDocument doc = new HtmlDocument();
			doc.TitleOfDocument = "T";
			doc.Add(new DataTableView(dt));

			string td = "<TD  align=\"left\"  valign=\"baseline\"  width=\"50\"  nowrap  bgcolor=\"#FF0010\"  >";
			Assert.Equal(
				"<style type=\"text/css\">a:link {text-decoration:underline;}a:visited {text-decoration:underline;}</style>" +
				"<html><head><title>T</title></head><body bgcolor=\"#FFFFFF\" link=\"000000\" vlink=\"000000\" alink=\"000000\">" +
				"<TABLE  width=\"80%\"  border=\"2\"  rules=\"none\"  frame=\"border\"  >" +
				"<TR  >" + td + "x</TD>" + td + "y</TD></TR></TABLE></body></html>",
				doc.ToHtml(config));
		}

		[Fact]
		public void DataTableViewRendersCaptionsAndFirstColumnOfADataTable()
		{
			// A plain DataTable gets its column names as a bold header row, and every cell gets
			// the grey background.
			DataTable dt = new DataTable();
			dt.Columns.Add("Lok");
			dt.Columns.Add("Adresse");
			dt.Rows.Add("BR 01", "3");
			// V<200> is written with &lt; and &gt; in the output.
			dt.Rows.Add("V<200>", "4");

			string td = "<TD  bgcolor=\"#D3D3D3\"  >";
			Assert.Equal(
				"<TABLE  border=\"1\"  >" +
				"<TR  >" + td + "<b>Lok</b></TD>" + td + "<b>Adresse</b></TD></TR>" +
				"<TR  >" + td + "BR 01</TD>" + td + "V&lt;200&gt;</TD></TR></TABLE>",
				new DataTableView(dt).ToHtml(config));
		}

		[Fact]
		public void HtmlDataTableWritesValuesThatAreNoTdAsPlainCells()
		{
			// A string column turns the inserted TD into its text; it still becomes a cell.
			HtmlDataTable dt = new HtmlDataTable();
			dt.Columns.Add("a");
			dt.InsertRow(new TD("x"));

			Assert.Equal("<TABLE  ><TR  ><TD  >x</TD></TR></TABLE>", new DataTableView(dt).ToHtml(config));
		}

		[Fact]
		public void TextBlockAndFontColourTheirText()
		{
			// The text colour comes out as two nested FONT tags around a left-aligned DIV.
			TextBlock block = new TextBlock();
			block.Text = "Halt";
			block.TextColor = Color.Red;
			Assert.Equal("<FONT  color=\"#FF0000\"  ><FONT  color=\"#FF0000\"  ><DIV  align=\"left\"  >Halt</DIV></FONT></FONT>",
				block.ToHtml(config));

			// A background colour together with Paragraph wraps the same markup in a one-cell
			// table inside a p element.
			block.BackgroundColor = Color.Yellow;
			block.Paragraph = true;
			Assert.Equal("<p><TABLE  bgcolor=\"#FFFF00\"  ><TR  ><TD  align=\"left\"  >" +
				"<FONT  color=\"#FF0000\"  ><FONT  color=\"#FF0000\"  ><DIV  align=\"left\"  >Halt</DIV></FONT></FONT>" +
				"</TD></TR></TABLE></p>",
				block.ToHtml(config));

			// The background goes on an enclosing table, bold becomes a b element, and size 2 is
			// written unchanged.
			Font bold = new Font("Arial", 2, FontStyle.Bold);
			FONT font = new FONT(bold, Color.Blue, Color.Lime);
			font.InLay = "Fahrt";
			// The expected face is taken from the Font object, so the check follows whatever
			// family the font resolved to.
			Assert.Equal("<table bgcolor=\"#00FF00\"><b><FONT  color=\"#0000FF\"  face=\"" + bold.Name + "\"  size=\"2\"  >Fahrt</FONT></b></table>",
				font.ToHtml(config));
		}

		[Fact]
		public void ReservedCharactersAreMasked()
		{
			TableView view = new TableView();
			// The title row spans two columns, and in both rows <, >, & and quotes are written as
			// entities.
			view.Add(new TableViewTitleRow("<S88> & \"Kontakt\""));
			view.Add(new TableViewRow("a<b", "c>d", Color.White));
			Assert.Equal(
				"<table width=\"100%\">" +
				"<tr bgcolor=\"#AAAAFF\"><td align=\"left\" colspan=\"2\"><font face=\"Arial\" size=\"3\" color=\"#000000\"><b>&lt;S88&gt; &amp; &quot;Kontakt&quot;</b></font></td></tr>" +
				"<tr bgcolor=\"#FFFFFF\"><td align=\"left\" width=\"50px\"><font face=\"Arial\" size=\"2\" color=\"#000000\"><b>a&lt;b</b></font></td>" +
				"<td bgcolor=\"#FFFFFF\"><font face=\"Arial\" size=\"2\" color=\"#000000\">c&gt;d</font></td></tr>" +
				"</table>",
				view.ToHtml(config));

			TableViewRowEx row = new TableViewRowEx(false);
			// The line text is masked in the same way when a hyperlink follows it.
			row.SetLineWithHyperlink("a<b & \"c\"", "Hilfe", "help.htm", 2, false, false);
			Assert.Contains("<td align=\"left\" colspan=\"2\">a&lt;b &amp; &quot;c&quot;&nbsp<a href=\"help.htm\">", row.ToHtml(config));
		}

		[Fact]
		public void HyperlinkColours()
		{
			// The colour chosen for the document fills the link, vlink and alink attributes of
			// body.
			HtmlDocument doc = new HtmlDocument(HyperlinkColors.Blue);
			TableViewRowEx row = new TableViewRowEx(TableViewRowColors.Green);
			// The & in the URL is written as &amp;, and the link text is framed by &lt and &gt, as
			// the expected string shows.
			row.SetHyperlink("Hilfe", "help.htm?a=1&b=2", 2, false);
			doc.Add(row);

			string html = doc.ToHtml(config);
			Assert.Contains("link=\"0000FF\" vlink=\"0000FF\" alink=\"0000FF\"", html);
			Assert.Contains("<tr bgcolor=\"#009000\"><td align=\"left\" colspan=\"2\">" +
				"<a href=\"help.htm?a=1&amp;b=2\"><font face=\"Arial\" size=\"2\">&ltHilfe&gt</font></a><br></td></tr>", html);
			Assert.Contains("link=\"FF0000\"", new HtmlDocument(HyperlinkColors.Red).ToHtml(config));
		}
	}
}
