// Stands in for the Facebook SDK's FBResult (a request's text and error).
public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string _text, string _error)
	{
		Text = _text;
		Error = _error;
	}
}
