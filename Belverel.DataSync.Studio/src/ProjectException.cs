/*
 * Exception carrying a message, an inner exception and an optional context string, which stays
 * null until SetContext assigns it.
 */
using System;

public sealed class ProjectException : Exception
{
    private string _context;

    public ProjectException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public string GetContext()
    {
        return _context;
    }

    public void SetContext(string value)
    {
        _context = value;
    }
}
