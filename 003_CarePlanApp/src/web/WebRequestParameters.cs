/*
 * Gives read access to URL-encoded form parameters taken either from a string or from a WebView2
 * request body. The collection is parsed on the first lookup through the indexer or GetValues,
 * then cached for all later calls.
 */
using Microsoft.Web.WebView2.Core;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace CarePlanApp.web
{
  public class WebRequestParameters
  {
    private string? _content = null;
    private CoreWebView2WebResourceRequest? _request = null;
    private NameValueCollection? parameterMap = null;

    public WebRequestParameters(String content)
    {
      _content = content;
    }

    public WebRequestParameters(CoreWebView2WebResourceRequest request)
    {
      _request = request;
    }

    /// <summary>
    /// When a name repeats, this returns the values joined by commas: for a body of a=1&amp;a=2 it
    /// gives "1,2", while GetValues gives both values separately.
    /// </summary>
    public String? this[String name]
    {
      get
      {
        createParameterMap();

        return parameterMap?[name];
      }
    }

    public string[]? GetValues(string name)
    {
      createParameterMap();

      return parameterMap?.GetValues(name);
    }

    private void createParameterMap()
    {
      if (parameterMap == null)
      {
        if (_request != null)
        {
          // The body is read as UTF-8 text. A request with no Content yields an empty collection,
          // so lookups return null.
          parameterMap = (_request.Content == null) ? new NameValueCollection() : HttpUtility.ParseQueryString(new StreamReader(_request.Content, Encoding.UTF8).ReadToEnd());
        }
        else
        {
          parameterMap = HttpUtility.ParseQueryString(_content ?? string.Empty);
        }
      }
    }
  }
}
