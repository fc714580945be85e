// Shared by the stand-ins for the two report engines that cannot be had (Crystal Reports'
// ReportDocument and ReportViewer's LocalReport): it writes the plain PDF they return, listing
// the report name, its parameters and the rows of its data, with PDFsharp. Text uses the Segoe WP
// fonts that ship inside PDFsharp (PdfSharp.WPFonts), so no system fonts are needed.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.WPFonts;

namespace LandmarkWeb.Stubs.ReportRendering
{
    internal static class ReportPdf
    {
        private static readonly object FontLock = new object();

        private const double PageWidth = 792;
        private const double PageHeight = 612;
        private const double Margin = 36;
        private const double LineHeight = 12;

        /// <summary>
        /// A landscape letter PDF: the title, each parameter as "name: value", then for each
        /// table its name, column headers and every row.
        /// </summary>
        public static byte[] Render(string title, IEnumerable<KeyValuePair<string, string>> parameters, IEnumerable<DataTable> tables)
        {
            EnsureFonts();
            using (var document = new PdfDocument())
            {
                document.Info.Title = title ?? string.Empty;
                var writer = new PageWriter(document);
                writer.Line(title ?? string.Empty, writer.TitleFont);
                writer.Line("Printed " + DateTime.Now.ToString("MM/dd/yyyy h:mm tt", CultureInfo.InvariantCulture), writer.TextFont);
                writer.Line(string.Empty, writer.TextFont);

                List<KeyValuePair<string, string>> parameterList = (parameters ?? Enumerable.Empty<KeyValuePair<string, string>>()).ToList();
                if (parameterList.Count > 0)
                {
                    writer.Line("Parameters", writer.BoldFont);
                    foreach (KeyValuePair<string, string> parameter in parameterList)
                    {
                        writer.Line(parameter.Key + ": " + parameter.Value, writer.TextFont);
                    }
                    writer.Line(string.Empty, writer.TextFont);
                }

                foreach (DataTable table in tables ?? Enumerable.Empty<DataTable>())
                {
                    if (table == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(table.TableName))
                    {
                        writer.Line(table.TableName, writer.BoldFont);
                    }
                    writer.Line(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)), writer.BoldFont);
                    foreach (DataRow row in table.Rows)
                    {
                        writer.Line(string.Join(" | ", row.ItemArray.Select(v => v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture))), writer.TextFont);
                    }
                    writer.Line(table.Rows.Count + " row(s)", writer.TextFont);
                    writer.Line(string.Empty, writer.TextFont);
                }
                writer.Close();

                using (var output = new MemoryStream())
                {
                    document.Save(output, false);
                    return output.ToArray();
                }
            }
        }

        private static void EnsureFonts()
        {
            lock (FontLock)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new SegoeWpFontResolver();
                }
            }
        }

        /// <summary>
        /// Writes lines down the pages, starting a new page when one is full and cutting lines
        /// that are wider than the page.
        /// </summary>
        private class PageWriter
        {
            private readonly PdfDocument _document;
            private XGraphics _graphics;
            private double _y;

            public readonly XFont TitleFont = new XFont("Segoe WP", 14, XFontStyleEx.Bold);
            public readonly XFont BoldFont = new XFont("Segoe WP", 9, XFontStyleEx.Bold);
            public readonly XFont TextFont = new XFont("Segoe WP", 9, XFontStyleEx.Regular);

            public PageWriter(PdfDocument document)
            {
                _document = document;
                NewPage();
            }

            public void Line(string text, XFont font)
            {
                if (_y + LineHeight > PageHeight - Margin)
                {
                    NewPage();
                }
                string fitted = text;
                double width = PageWidth - 2 * Margin;
                while (fitted.Length > 0 && _graphics.MeasureString(fitted, font).Width > width)
                {
                    fitted = fitted.Substring(0, fitted.Length - 1);
                }
                _graphics.DrawString(fitted, font, XBrushes.Black, new XPoint(Margin, _y + font.Size));
                _y += Math.Max(LineHeight, font.Size * 1.4);
            }

            public void Close()
            {
                _graphics.Dispose();
            }

            private void NewPage()
            {
                if (_graphics != null)
                {
                    _graphics.Dispose();
                }
                PdfPage page = _document.AddPage();
                page.Width = XUnit.FromPoint(PageWidth);
                page.Height = XUnit.FromPoint(PageHeight);
                _graphics = XGraphics.FromPdfPage(page);
                _y = Margin;
            }
        }

        /// <summary>
        /// Gives every font request the Segoe WP face (regular or bold) that PDFsharp carries.
        /// </summary>
        private class SegoeWpFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo(isBold ? "SegoeWP-Bold" : "SegoeWP");
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWP-Bold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
            }
        }
    }
}
