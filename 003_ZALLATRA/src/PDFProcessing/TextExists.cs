/*
 * Reports whether a phrase occurs in a PDF. It opens the file named by the first path entry, with
 * its password if one is given, and scans pages in order until one of them contains the phrase.
 * The result is stored as a TextExistsResponse and published through AddOutputVariable.
 * isTextExist matches the phrase's space-separated parts against consecutive words of a single
 * page, so a phrase split across two pages is not found.
 */
using System;
using UglyToad.PdfPig;
using System.Collections.Generic;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Exceptions;
using System.Linq;
using ZALLATRA.PDFProcessing;

namespace ZALLATRA.PDFProcessing
{
    class TextExists : PDFProcessing
    {
        private static string classname = "TextExists";

        private TextExistsResponse response;
        public override IOutputUserData outputUserData => response;

        public override void ValidateRunServerContract()
        {
            logger.Entry(classname + ".ValidateRunServerContract");

            base.ValidateRunServerContract();

            // Run reads userData.exist.text without any further checks, so both values must be
            // non-null here.
            if ((userData.exist == null) ||
                (userData.exist.text == null))
            {
                throw new InvalidServerContractException("Invalid 'exist' param ");
            }
        }

        public override void Run()
        {
            logger.Entry(classname + ".Run");

            base.Run();
            //perform process
            TextExistsUserData textExists = userData.exist;
            ParsingOptions options = null;
            BrowsePath browsePath = userData.path[0];
            // Without a password, options stays null and the file is opened without one.
            if (browsePath.password != null)
            {
                options = new ParsingOptions();
                options.Password = browsePath.password;
            }
            PdfDocument document;
            try
            {
                document = PdfDocument.Open(browsePath.value, options);
            }
            catch (PdfDocumentEncryptedException e)
            {
                // No password, or a wrong one, for a protected file.
                throw new IncorrectPDFPasswordException(e.Message);
            }
            using (document)
            {
                bool isExist = false;
                // Pages are numbered from 1. The loop stops at the first page containing the
                // phrase, and a document with no pages leaves the result false.
                for (int count = 1; count <= document.NumberOfPages; count++)
                {
                    var page = document.GetPage(count);

                    var words = page.GetWords();

                    isExist = isTextExist(textExists.text, words);

                    Console.WriteLine("IsExist {0}", isExist);

                    if (isExist)
                    {
                        break;
                    }
                }

                response = new TextExistsResponse
                {
                    text_exists = isExist
                };

                AddOutputVariable(runTaskData);
            }
        }

        private bool isTextExist(string text, IEnumerable<Word> inWords)
        {

            // Each part of the phrase is compared with one word by exact, case-sensitive string
            // equality, and every part must match in sequence.
            string[] elements = text.Split(' ');
            int elemCount = 0;

            for (int count = 0; count < inWords.Count(); count++)
            {
                var word = inWords.ElementAt(count);

                Console.WriteLine(word.Text);

                if (word.Text == elements[elemCount])
                {
                    elemCount++;   
                }
                else
                {
                    // On a mismatch the index steps back by the number of parts already matched,
                    // and the loop's increment then restarts the scan one word after the partial
                    // match began. For example, with phrase "a b" and words a, a, b: the first a
                    // matches, the second a fails so count goes back to 0 and then 1, then a and b
                    // match and the method returns true.
                    count -= elemCount;
                    elemCount = 0;
                }

                if (elements.Count() == elemCount)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
