/*
 * Renders a DataTable as an HTML table string. If the table's runtime type is exactly
 * HtmlDataTable, each row becomes a TR whose cells are either TD objects taken as they are or
 * values wrapped in new TDs, all placed inside the TABLE from TableAttributes. Otherwise a two-row
 * summary is built from the column captions and the first value of each row.
 */
using System;
using System.Data;
using System.Text;

namespace Ralranor.Text.Html
{
	public class DataTableView : HtmlBase
	{
		private DataTable m_datatable;
		public	DataTable	Table
		{
			get {return m_datatable;}

			set {m_datatable = value;}
		}

		public	HtmlDataTable	HtmlTable
		{
			get
			{
				if (m_datatable == null)
					return null;
					
				// The exact type comparison means a subclass of HtmlDataTable also yields null
				// here.
				if (m_datatable.GetType() != typeof(HtmlDataTable))
					return null;
					
				return m_datatable as HtmlDataTable;
			}

			set {m_datatable = value;}
		}

		public DataTableView(DataTable dt)
		{
			// Only the constructor rejects null; the Table setter accepts it, and ToHtml then
			// returns a placeholder string.
			if ( dt == null )
				throw new ArgumentNullException ("dt","Parameter dt in Table.c'tor darf nicht null sein.");

			m_datatable = dt;
		}

		public override string ToHtml(IHtmlBuilderConfiguration configuration)
		{
			if (m_datatable == null)
				return "<BR> table = null <BR>";

			if (m_datatable.GetType() == typeof(HtmlDataTable))
			{
				// create new table
				TABLE		htmltable = HtmlTable.TableAttributes;
				TR			htmltr = new TR();

				// create expanded string with rows of html
				StringBuilder		sb = new StringBuilder();


				foreach (DataRow r in HtmlTable.Rows)
				{
					if (r == null)
						continue;
						
					htmltr = new TR();

					foreach (object s in r.ItemArray)
					{
						// Only null items are skipped; DBNull values become an empty cell because
						// DBNull's ToString returns an empty string.
						if (s == null)
							continue;
						
						if (s.GetType() == typeof(TD))
						{
							htmltr.InLay += ((TD) s).ToHtml(configuration);
						}
						else
						{
							htmltr.InLay += new TD(s.ToString()).ToHtml(configuration);
						}
					}
					
					sb.Append(htmltr.ToHtml(configuration));
				}

				// add html string to the table.
				htmltable.InLay = sb.ToString();
				
				// return html string
				return htmltable.ToHtml(configuration);
			}
			
			// create new table
			TABLE			table = new TABLE();

			// create a single row with all column names and fill it into the table
			TR			tr = new TR();
			TD			td = new TD();
			// One TD is reused for every cell, so the LightGray background also applies to the
			// value row.
			td.bgColor = System.Drawing.Color.LightGray;
			StringBuilder	sbRow = new StringBuilder();

			foreach (DataColumn c in m_datatable.Columns)
			{
				if (c == null)
					continue;
				td.InLay = "<b>" + HtmlHelper.MaskReservedCharacters(c.Caption,false) + "</b>";
				sbRow.Append(td.ToHtml(configuration));
			}
			tr.InLay = sbRow.ToString();
			table.InLay = tr.ToHtml(configuration);

			// create a second row with the first value of every row in the dataTable.
			sbRow = new StringBuilder();

			// Each data row adds one cell to a single second row, so rows appear side by side:
			// with columns A,B and rows (1,x),(2,y) the output is a header row A|B and a row 1|2.
			// ItemArray[0] requires at least one column.
			foreach (DataRow r in m_datatable.Rows)
			{
				if (r == null)
					continue;
					
				td.InLay = HtmlHelper.MaskReservedCharacters(r.ItemArray[0].ToString(),false);
				sbRow.Append(td.ToHtml(configuration));
			}
			tr.InLay = sbRow.ToString();
			table.InLay += tr.ToHtml(configuration);

			table.border = new border(1);

			return table.ToHtml(configuration);
		}

	}
}
