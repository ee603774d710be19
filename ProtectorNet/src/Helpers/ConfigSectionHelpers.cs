/*
 * HTML helper extensions that write an opening tag straight to the view's writer and return a
 * ClosingTagHelper, which writes the matching closing text when disposed, so each helper is meant
 * for a using block whose body renders inside the element.
 */
using System;
using System.IO;
using ServiceStack.Html;

namespace ProtectorNet.Helpers
{
    public static class ConfigSectionHelpers
    {
        /// <summary>
        /// sectionName fills the {0} slot; with the default format the section is visible only
        /// while $root.currentSection() equals that name.
        /// </summary>
        public static IDisposable BeginPREditSection(this HtmlHelper html, string sectionName, string expressionFormat= "<section class=\"fieldGroup\" data-bind=\"visible: $root.currentSection() == '{0}'\">")
        {
            var writer = html.ViewContext.Writer;
            writer.Write(string.Format(expressionFormat, sectionName));
            return new ClosingTagHelper(writer, "</section>");
        }

        /// <summary>
        /// The default format is empty, so nothing opens, yet disposal still writes the closing
        /// knockout comment.
        /// </summary>
        public static IDisposable BeginPRConfigSection(this HtmlHelper html, string sectionName, string expressionFormat = "")
        {
            var writer = html.ViewContext.Writer;
            writer.Write(string.Format(expressionFormat, sectionName));
            return new ClosingTagHelper(writer, "<!-- /ko -->");
        }



        public static IDisposable BeginAlignedTableCell(this HtmlHelper html, TableCellAlignment alignment)
        {
            string cssCls = null;
            // Any alignment outside these three leaves cssCls null, producing "<td class=''>".
            switch (alignment)
            {
                case TableCellAlignment.Left: cssCls = "align_left"; break;
                case TableCellAlignment.Right: cssCls = "align_right"; break;
                case TableCellAlignment.Center: cssCls = "align_center"; break;
            }
            var writer = html.ViewContext.Writer;
            writer.Write(string.Format("<td class='{0}'>", cssCls));
            return new ClosingTagHelper(writer, "</td>");
        }
    }

    class ClosingTagHelper : IDisposable
    {
        private readonly TextWriter _writer;
        private readonly string _tag;

        public ClosingTagHelper(TextWriter writer, string tag)
        {
            _writer = writer;

            _tag = tag;
        }

        public void Dispose()
        {
            // Each Dispose call writes the tag again.
            _writer.Write(_tag);
        }
    }

}
