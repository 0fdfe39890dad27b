/*
 * Groups the PDF words inside a rectangle into rows of text cells. Only words lying wholly in the
 * rect are used; they are bucketed by floored bottom edge, with rows ordered top first, and a word
 * starting within the column threshold right of the last cell joins that cell. A row whose first
 * cell starts within 10 units of the last kept row's first cell is kept as a new row. Any other
 * row is folded into the last kept row by matching cell left edges, and the cells' text is
 * returned row by row.
 */
using UglyToad.PdfPig;
using System.Collections.Generic;
using System;
using System.Linq;
using UglyToad.PdfPig.Core;
using Newtonsoft.Json;

namespace ZALLATRA.PDFProcessing
{
    /// <summary>
    /// Only Text is serialized; the edges are used just for merging.
    /// </summary>
    public class TableCell
    {
        [JsonIgnore]
        public double Left { get; set; }

        [JsonIgnore]
        public double Right { get; set; }

        public string Text { get; set; }

        public TableCell(double left, double right, string text)
        {
            Left = left;
            Right = right;
            Text = text;
        }
    }

    class PDFPageNotFoundException : Exception
    {
        public PDFPageNotFoundException(string message) : base(message) { }
    }

    class ExtractTable : PDFProcessing
    {
        /// <summary>
        /// Maximum left-edge difference, in PDF units, for two cells to count as the same column.
        /// </summary>
        private const int COL_ERR_TOLERANCE = 10;

        /// <summary>
        /// pageNumber is one-based as PdfPig expects; an out-of-range number throws from GetPage.
        /// </summary>
        public List<List<string>> ExtractTableFromPage(PdfDocument document, int pageNumber, Rect tableRect, double columnThreshold = 10.0)
        {
            // Open the specified page
            var page = document.GetPage(pageNumber);

            PdfRectangle pdfTableRect = PDFRectangleFrom(tableRect);

            // Extract words from the table area
            var words = page.GetWords().Where(word => IsWordInTableArea(word, pdfTableRect)).ToList();

            // Keys sort descending, and PDF y grows upward, so rows come out top to bottom.
            var rows = new SortedDictionary<double, List<TableCell>>(Comparer<double>.Create((x, y) => y.CompareTo(x)));

            // Sort words into rows and columns

            TableCell previousCell = null;

            foreach (var word in words)
            {
                // Words whose bottoms floor to the same integer share a row: bottoms of 100.2 and
                // 100.9 both give 100, while 99.9 gives 99.
                double rowKey = Math.Floor(word.BoundingBox.Bottom);

                if (!rows.ContainsKey(rowKey))
                {
                    rows[rowKey] = new List<TableCell>();
                }

                // Join the word to the previous cell when it follows it closely on the right
                if (previousCell != null && word.BoundingBox.Left > previousCell.Right && word.BoundingBox.Left - previousCell.Right < columnThreshold)
                {
                    // previousCell is not reset when the row key changes, so merging depends only
                    // on the horizontal gap. Example: a cell ending at 120 and a word starting at
                    // 124 (gap 4 under 10) turn "Net" and "Amount" into "Net Amount".
                    previousCell.Text = previousCell.Text + " " + word.Text;
                    previousCell.Right = word.BoundingBox.Right;
                }
                else
                {
                    TableCell newCell = new TableCell(word.BoundingBox.Left, word.BoundingBox.Right, word.Text);
                    rows[rowKey].Add(newCell);
                    previousCell = newCell;
                }
            }

            var sortedRows = new List<List<TableCell>>();
            List<TableCell> lastRowCells = null;
            foreach (var row in rows)
            {
                var sortedRowCells = row.Value.OrderBy(cell => cell.Left).ToList();

                if (sortedRows.Count() == 0)
                {
                    sortedRows.Add(sortedRowCells);
                    lastRowCells = sortedRowCells;
                }
                else
                {
                    TableCell firstCellOfLastRow = lastRowCells.First();
                    TableCell firstCellOfCurrentRow = sortedRowCells.First();

                    // Example: first cells at 50 and 55 differ by 5, so the current row is kept;
                    // at 50 and 72 the difference of 22 folds it into the previous row.
                    double colDeltaInPixels = Math.Abs(firstCellOfLastRow.Left - firstCellOfCurrentRow.Left);
                    if (colDeltaInPixels < COL_ERR_TOLERANCE)
                    {
                        sortedRows.Add(sortedRowCells);
                        lastRowCells = sortedRowCells;
                    }
                    else
                    {
                        // Each cell joins the first last-row cell whose left edge is within 10;
                        // cells with no such cell are not carried into the result.
                        foreach (TableCell cell in sortedRowCells)
                        {
                            foreach (TableCell lastRowCell in lastRowCells)
                            {
                                double deltaColBetweenCells = Math.Abs(lastRowCell.Left - cell.Left);
                                if (deltaColBetweenCells < COL_ERR_TOLERANCE)
                                {
                                    lastRowCell.Text = lastRowCell.Text + " " + cell.Text;
                                    lastRowCell.Right = lastRowCell.Right < cell.Right ? cell.Right : cell.Right;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            var rowData = new List<List<string>>();
            foreach (var row in sortedRows)
            {
                var rowValues = new List<string>();

                foreach (var cellData in row)
                {
                    rowValues.Add(cellData.Text);
                }
                rowData.Add(rowValues);
            }
            return rowData;
        }

        private bool IsWordInTableArea(UglyToad.PdfPig.Content.Word word, PdfRectangle tableRect)
        {
            // Edges are inclusive, so a word touching the table border still counts.
            return word.BoundingBox.Left >= tableRect.Left
                && word.BoundingBox.Top <= tableRect.Top
                && word.BoundingBox.Right <= tableRect.Right
                && word.BoundingBox.Bottom >= tableRect.Bottom;
        }
    }
}
