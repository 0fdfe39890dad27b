' Stand-in for Microsoft Excel's interop assembly: the file formats ClosedXML does not read or write,
' for Workbooks.Open and Workbook.SaveAs. The legacy .xls format (xlExcel8) goes through NPOI's HSSF
' (values, formulas and number formats); .csv is read as typed input into one sheet named after the
' file; a password to open is ECMA-376 agile encryption (AES-256, SHA-512), an EncryptionInfo and an
' EncryptedPackage stream in a compound file (NPOI's POIFS), written and read here.
Imports System.IO
Imports System.Security.Cryptography
Imports System.Text
Imports System.Xml.Linq
Imports ClosedXML.Excel
Imports NPOI.HSSF.UserModel
Imports NPOI.POIFS.FileSystem
Imports NPOI.SS.UserModel

Namespace Global.Microsoft.Office.Interop.Excel

    Friend Module FileFormats

        ' ---- .xls ------------------------------------------------------------------------------

        Friend Function OpenXls(path As String) As XLWorkbook
            Dim book As HSSFWorkbook
            Using stream As FileStream = File.OpenRead(path)
                book = New HSSFWorkbook(stream)
            End Using
            Dim xl As New XLWorkbook()
            For i As Integer = 0 To book.NumberOfSheets - 1
                Dim sheet As ISheet = book.GetSheetAt(i)
                Dim target As IXLWorksheet = xl.Worksheets.Add(sheet.SheetName)
                For Each row As IRow In sheet
                    For Each source As ICell In row.Cells
                        Dim cell As IXLCell = target.Cell(source.RowIndex + 1, source.ColumnIndex + 1)
                        Dim type As CellType = If(source.CellType = CellType.Formula, source.CachedFormulaResultType, source.CellType)
                        Select Case type
                            Case CellType.Numeric
                                If DateUtil.IsCellDateFormatted(source) Then
                                    cell.Value = DateTime.FromOADate(source.NumericCellValue)
                                Else
                                    cell.Value = source.NumericCellValue
                                End If
                            Case CellType.String
                                cell.Value = source.StringCellValue
                            Case CellType.Boolean
                                cell.Value = source.BooleanCellValue
                        End Select
                        If source.CellType = CellType.Formula Then
                            cell.FormulaA1 = source.CellFormula
                        End If
                        Dim format As String = source.CellStyle.GetDataFormatString()
                        If format IsNot Nothing AndAlso format <> "General" Then
                            cell.Style.NumberFormat.Format = format
                        End If
                    Next
                Next
            Next
            Return xl
        End Function

        Friend Sub SaveXls(xl As XLWorkbook, target As String)
            Dim book As New HSSFWorkbook()
            Dim styles As New Dictionary(Of String, ICellStyle)
            For Each sheet In xl.Worksheets.OrderBy(Function(s) s.Position)
                Dim written As ISheet = book.CreateSheet(sheet.Name)
                For Each cell In sheet.CellsUsed()
                    Dim r As Integer = cell.Address.RowNumber - 1
                    Dim row As IRow = If(written.GetRow(r), written.CreateRow(r))
                    Dim copy As ICell = row.CreateCell(cell.Address.ColumnNumber - 1)
                    Dim value As XLCellValue = cell.Value
                    Dim format As String = cell.Style.NumberFormat.Format
                    If cell.HasFormula Then
                        copy.SetCellFormula(cell.FormulaA1)
                    ElseIf value.IsNumber Then
                        copy.SetCellValue(value.GetNumber())
                    ElseIf value.IsDateTime Then
                        copy.SetCellValue(value.GetDateTime().ToOADate())
                        If String.IsNullOrEmpty(format) Then format = "m/d/yy"
                    ElseIf value.IsTimeSpan Then
                        copy.SetCellValue(value.GetTimeSpan().TotalDays)
                        If String.IsNullOrEmpty(format) Then format = "h:mm:ss"
                    ElseIf value.IsBoolean Then
                        copy.SetCellValue(value.GetBoolean())
                    Else
                        copy.SetCellValue(cell.GetFormattedString())
                    End If
                    If Not String.IsNullOrEmpty(format) AndAlso format <> "General" Then
                        Dim style As ICellStyle = Nothing
                        If Not styles.TryGetValue(format, style) Then
                            style = book.CreateCellStyle()
                            style.DataFormat = book.CreateDataFormat().GetFormat(format)
                            styles(format) = style
                        End If
                        copy.CellStyle = style
                    End If
                Next
            Next
            Using stream As New FileStream(target, FileMode.Create, FileAccess.Write)
                book.Write(stream)
            End Using
        End Sub

        ' ---- .csv ------------------------------------------------------------------------------

        ' Comma-separated fields, "" quoting; each field read as typed input.
        Friend Function OpenCsv(path As String) As XLWorkbook
            Dim xl As New XLWorkbook()
            Dim name As String = System.IO.Path.GetFileNameWithoutExtension(path)
            Dim sheet As IXLWorksheet = xl.Worksheets.Add(If(name.Length > 31, name.Substring(0, 31), name))
            Dim text As String = File.ReadAllText(path)
            Dim row As Integer = 1, column As Integer = 1, i As Integer = 0
            Dim field As New StringBuilder()
            Dim quoted As Boolean = False
            While i <= text.Length
                Dim ch As Char = If(i < text.Length, text(i), ControlChars.Lf)
                If quoted Then
                    If ch = """"c AndAlso i + 1 < text.Length AndAlso text(i + 1) = """"c Then
                        field.Append(""""c)
                        i += 1
                    ElseIf ch = """"c Then
                        quoted = False
                    Else
                        field.Append(ch)
                    End If
                ElseIf ch = """"c Then
                    quoted = True
                ElseIf ch = ","c OrElse ch = ControlChars.Lf Then
                    If field.Length > 0 Then
                        RangeClass.SetCell(sheet.Cell(row, column), field.ToString())
                    End If
                    field.Clear()
                    If ch = ","c Then
                        column += 1
                    Else
                        row += 1
                        column = 1
                    End If
                ElseIf ch <> ControlChars.Cr Then
                    field.Append(ch)
                End If
                i += 1
            End While
            Return xl
        End Function

        ' ---- Password to open ------------------------------------------------------------------

        Private ReadOnly VerifierInputKey As Byte() = {&HFE, &HA7, &HD2, &H76, &H3B, &H4B, &H9E, &H79}
        Private ReadOnly VerifierValueKey As Byte() = {&HD7, &HAA, &HF, &H6D, &H30, &H61, &H34, &H4E}
        Private ReadOnly SecretKeyKey As Byte() = {&H14, &H6E, &HB, &HE7, &HAB, &HAC, &HD0, &HD6}
        Private ReadOnly HmacKeyKey As Byte() = {&H5F, &HB2, &HAD, &H1, &HC, &HB9, &HE1, &HF6}
        Private ReadOnly HmacValueKey As Byte() = {&HA0, &H67, &H7F, &H2, &HB2, &H2C, &H84, &H33}
        Private Const SpinCount As Integer = 100000
        Private ReadOnly Encryption As XNamespace = "http://schemas.microsoft.com/office/2006/encryption"
        Private ReadOnly PasswordEncryptor As XNamespace = "http://schemas.microsoft.com/office/2006/keyEncryptor/password"

        ' A compound file (an .xls, or an encrypted workbook) starts with this signature.
        Friend Function IsCompoundFile(path As String) As Boolean
            Dim head(7) As Byte
            Using stream As FileStream = File.OpenRead(path)
                If stream.Read(head, 0, 8) < 8 Then
                    Return False
                End If
            End Using
            Return head.SequenceEqual(New Byte() {&HD0, &HCF, &H11, &HE0, &HA1, &HB1, &H1A, &HE1})
        End Function

        ' The package bytes of an encrypted workbook, Nothing for a compound file that is not one.
        ' A wrong password fails as in Excel.
        Friend Function Decrypt(path As String, password As String) As Byte()
            Dim fs As POIFSFileSystem
            Using stream As FileStream = File.OpenRead(path)
                fs = New POIFSFileSystem(stream)
            End Using
            If Not fs.Root.HasEntry("EncryptionInfo") Then
                Return Nothing
            End If
            Dim info As Byte() = ReadDocument(fs, "EncryptionInfo")
            Dim package As Byte() = ReadDocument(fs, "EncryptedPackage")
            Dim xml As XDocument = XDocument.Parse(Encoding.UTF8.GetString(info, 8, info.Length - 8).TrimStart(ChrW(&HFEFF)))
            Dim keyData As XElement = xml.Root.Element(Encryption + "keyData")
            Dim encryptedKey As XElement = xml.Root.Descendants(PasswordEncryptor + "encryptedKey").First()
            Dim salt As Byte() = Convert.FromBase64String(encryptedKey.Attribute("saltValue").Value)
            Dim spin As Integer = Integer.Parse(encryptedKey.Attribute("spinCount").Value)
            Dim hash As Byte() = PasswordHash(password, salt, spin)
            Dim verifier As Byte() = Aes(False, Derive(hash, VerifierInputKey), salt, Convert.FromBase64String(encryptedKey.Attribute("encryptedVerifierHashInput").Value))
            Dim verifierHash As Byte() = Aes(False, Derive(hash, VerifierValueKey), salt, Convert.FromBase64String(encryptedKey.Attribute("encryptedVerifierHashValue").Value))
            Using sha As SHA512 = SHA512.Create()
                If Not sha.ComputeHash(verifier.Take(16).ToArray()).SequenceEqual(verifierHash.Take(64)) Then
                    Throw MethodFailed("The password you supplied is not correct. Verify that the CAPS LOCK key is off and be sure to use the correct capitalization.")
                End If
            End Using
            Dim secret As Byte() = Aes(False, Derive(hash, SecretKeyKey), salt, Convert.FromBase64String(encryptedKey.Attribute("encryptedKeyValue").Value)).Take(32).ToArray()
            Dim dataSalt As Byte() = Convert.FromBase64String(keyData.Attribute("saltValue").Value)
            Dim size As Long = BitConverter.ToInt64(package, 0)
            Dim result As New MemoryStream()
            For segment As Integer = 0 To CInt((package.Length - 8 - 1) \ 4096)
                Dim length As Integer = Math.Min(4096, package.Length - 8 - segment * 4096)
                Dim block As Byte() = New Byte(length - 1) {}
                Array.Copy(package, 8 + segment * 4096, block, 0, length)
                Dim plain As Byte() = Aes(False, secret, SegmentIv(dataSalt, BitConverter.GetBytes(segment)), block)
                result.Write(plain, 0, plain.Length)
            Next
            Return result.ToArray().Take(CInt(size)).ToArray()
        End Function

        ' Writes package (a workbook's bytes) to path encrypted with password.
        Friend Sub Encrypt(package As Byte(), path As String, password As String)
            Dim salt As Byte() = Random(16), dataSalt As Byte() = Random(16), verifier As Byte() = Random(16)
            Dim secret As Byte() = Random(32), hmacKey As Byte() = Random(64)
            Dim hash As Byte() = PasswordHash(password, salt, SpinCount)
            Dim encrypted As New MemoryStream()
            encrypted.Write(BitConverter.GetBytes(CLng(package.Length)), 0, 8)
            For segment As Integer = 0 To Math.Max(0, (package.Length - 1) \ 4096)
                Dim length As Integer = Math.Min(4096, package.Length - segment * 4096)
                Dim block As Byte() = New Byte(((length + 15) \ 16) * 16 - 1) {}
                Array.Copy(package, segment * 4096, block, 0, length)
                Dim cipher As Byte() = Aes(True, secret, SegmentIv(dataSalt, BitConverter.GetBytes(segment)), block)
                encrypted.Write(cipher, 0, cipher.Length)
            Next
            Dim encryptedPackage As Byte() = encrypted.ToArray()
            Dim hmacValue As Byte()
            Using hmac As New HMACSHA512(hmacKey)
                hmacValue = hmac.ComputeHash(encryptedPackage)
            End Using
            Dim verifierHash As Byte()
            Using sha As SHA512 = SHA512.Create()
                verifierHash = sha.ComputeHash(verifier)
            End Using
            Dim cipherAttributes = Function(saltValue As Byte()) New Object() {
                New XAttribute("saltSize", 16), New XAttribute("blockSize", 16), New XAttribute("keyBits", 256), New XAttribute("hashSize", 64),
                New XAttribute("cipherAlgorithm", "AES"), New XAttribute("cipherChaining", "ChainingModeCBC"), New XAttribute("hashAlgorithm", "SHA512"),
                New XAttribute("saltValue", Convert.ToBase64String(saltValue))}
            Dim xml As New XElement(Encryption + "encryption",
                New XAttribute(XNamespace.Xmlns + "p", PasswordEncryptor.NamespaceName),
                New XElement(Encryption + "keyData", cipherAttributes(dataSalt)),
                New XElement(Encryption + "dataIntegrity",
                    New XAttribute("encryptedHmacKey", Convert.ToBase64String(Aes(True, secret, SegmentIv(dataSalt, HmacKeyKey), hmacKey))),
                    New XAttribute("encryptedHmacValue", Convert.ToBase64String(Aes(True, secret, SegmentIv(dataSalt, HmacValueKey), hmacValue)))),
                New XElement(Encryption + "keyEncryptors",
                    New XElement(Encryption + "keyEncryptor", New XAttribute("uri", PasswordEncryptor.NamespaceName),
                        New XElement(PasswordEncryptor + "encryptedKey", New XAttribute("spinCount", SpinCount), cipherAttributes(salt),
                            New XAttribute("encryptedVerifierHashInput", Convert.ToBase64String(Aes(True, Derive(hash, VerifierInputKey), salt, verifier))),
                            New XAttribute("encryptedVerifierHashValue", Convert.ToBase64String(Aes(True, Derive(hash, VerifierValueKey), salt, verifierHash))),
                            New XAttribute("encryptedKeyValue", Convert.ToBase64String(Aes(True, Derive(hash, SecretKeyKey), salt, secret)))))))
            Dim info As New MemoryStream()
            info.Write({4, 0, 4, 0, &H40, 0, 0, 0}, 0, 8)
            Dim text As Byte() = Encoding.UTF8.GetBytes("<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>" & vbCrLf & xml.ToString(System.Xml.Linq.SaveOptions.DisableFormatting))
            info.Write(text, 0, text.Length)
            Dim fs As New POIFSFileSystem()
            fs.CreateDocument(New MemoryStream(info.ToArray()), "EncryptionInfo")
            fs.CreateDocument(New MemoryStream(encryptedPackage), "EncryptedPackage")
            Using stream As New FileStream(path, FileMode.Create, FileAccess.Write)
                fs.WriteFileSystem(stream)
            End Using
        End Sub

        Private Function ReadDocument(fs As POIFSFileSystem, name As String) As Byte()
            Using stream As Stream = fs.CreateDocumentInputStream(name), copy As New MemoryStream()
                stream.CopyTo(copy)
                Return copy.ToArray()
            End Using
        End Function

        ' H0 = SHA-512(salt + password), then spinCount rounds of SHA-512(round + H).
        Private Function PasswordHash(password As String, salt As Byte(), spin As Integer) As Byte()
            Using sha As SHA512 = SHA512.Create()
                Dim hash As Byte() = sha.ComputeHash(salt.Concat(Encoding.Unicode.GetBytes(password)).ToArray())
                For i As Integer = 0 To spin - 1
                    hash = sha.ComputeHash(BitConverter.GetBytes(i).Concat(hash).ToArray())
                Next
                Return hash
            End Using
        End Function

        ' The 256-bit key of one block key: SHA-512(H + blockKey), cut to 32 bytes.
        Private Function Derive(hash As Byte(), blockKey As Byte()) As Byte()
            Using sha As SHA512 = SHA512.Create()
                Return sha.ComputeHash(hash.Concat(blockKey).ToArray()).Take(32).ToArray()
            End Using
        End Function

        Private Function SegmentIv(salt As Byte(), blockKey As Byte()) As Byte()
            Using sha As SHA512 = SHA512.Create()
                Return sha.ComputeHash(salt.Concat(blockKey).ToArray()).Take(16).ToArray()
            End Using
        End Function

        ' AES-CBC without padding; data is a whole number of blocks.
        Private Function Aes(encrypt As Boolean, key As Byte(), iv As Byte(), data As Byte()) As Byte()
            Using cipher As System.Security.Cryptography.Aes = System.Security.Cryptography.Aes.Create()
                cipher.Mode = CipherMode.CBC
                cipher.Padding = PaddingMode.None
                Using transform As ICryptoTransform = If(encrypt, cipher.CreateEncryptor(key, iv), cipher.CreateDecryptor(key, iv))
                    Return transform.TransformFinalBlock(data, 0, data.Length)
                End Using
            End Using
        End Function

        Private Function Random(count As Integer) As Byte()
            Dim bytes(count - 1) As Byte
            Using rng As RandomNumberGenerator = RandomNumberGenerator.Create()
                rng.GetBytes(bytes)
            End Using
            Return bytes
        End Function
    End Module

End Namespace
