namespace Brareza.Common
{
    /// <summary>
    /// The place a string is written to, which decides how Escaping.Escape escapes it.
    /// Names that stand for the same escaping share a value.
    /// </summary>
    public enum EscapeFor
    {
        /// <summary>HTML text and attribute values: &amp; &lt; &gt; " ' become entities.</summary>
        Html = 0,
        HTML = Html,
        HtmlBody = Html,
        HtmlValue = Html,
        HtmlInput = Html,
        HtmlAttribute = Html,
        HTMLAttribute = Html,
        HtmlAttributeEncode = Html,
        AttributeValueDoubleQuoted = Html,
        Visual = Html,
        Unknown = Html,

        /// <summary>The string is returned as it is.</summary>
        None,

        /// <summary>XML text and attribute values.</summary>
        Xml,
        XmlAttribute = Xml,

        /// <summary>The inside of a JavaScript string literal in either quote, safe inside a script block.</summary>
        JavaScript,
        Javascript = JavaScript,
        JScript = JavaScript,
        JsString = JavaScript,
        JavascriptString = JavaScript,
        JavaScriptStringLiteral = JavaScript,
        JavascriptStringLiteral = JavaScript,
        EcmaScriptStringLiteral = JavaScript,
        ScriptStringLiteral = JavaScript,
        JavaScriptStringWithSingleQuotes = JavaScript,
        ScriptCodeBlock = JavaScript,

        /// <summary>A JavaScript string literal with every character that is not a letter or digit as a \uXXXX escape.</summary>
        JavaScriptStringWithIndividualCharacters,

        /// <summary>One name or value of a URL query string.</summary>
        QueryString,
        Query = QueryString,
        UriQuery = QueryString,
        UrlParameter = QueryString,
        UrlEncoded = QueryString,
        HttpQueryStringTransport = QueryString,

        /// <summary>A whole URL: only characters a URL cannot hold are escaped.</summary>
        Uri,
        Url = Uri,

        /// <summary>The inside of a single-quoted SQL string literal.</summary>
        Sql,
        SqlString = Sql,
        Values = Sql,
        DatabaseStoredProcedure = Sql,

        /// <summary>A complete XPath string literal, quotes included.</summary>
        XPath,

        /// <summary>Backslash, single and double quote get a backslash before them.</summary>
        Backslash,
    }
}
