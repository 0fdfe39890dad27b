/*
 * Exception that only passes its message on to Exception.
 */
using System;

namespace ZALLATRA
{
	public class InvalidFileOrFolderException : Exception
	{
		public InvalidFileOrFolderException(string message) : base(message)
		{

		}
	}
}
