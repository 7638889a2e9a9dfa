using System.Collections.Generic;
using System.Text;
using TMPro;

/// <summary>
/// Screen for the news state: asks the server for its news posts and lists each post's title and
/// text; the server marks them read, and the home badge and critical-news popup clear when the
/// screen opens. Back returns to the screen it came from.
/// </summary>
public class NewsScreen : BaseScreen
{
	TextMeshProUGUI txtNews;

	public NewsScreen() : base(eState.news, true, false)
	{
	}

	public override void Init()
	{
		base.Init();

		txtNews = Get<TextMeshProUGUI>("txtNews");
	}

	public override void Enter()
	{
		base.Enter();

		txtNews.text = string.Empty;
		Data.serverApi.newsList.Call(OnNewsLoaded);

		// Seeing the list reads every item, so the home badge and the critical-news popup clear.
		Settings.newsUnreadCount = 0;
		Settings.newsHasCritical = false;

		SetNextButtonVisibility(false);
		SetBackButtonVisibility(true);
	}

	void OnNewsLoaded(DServerApi item, int error)
	{
		// if we've already left this screen, return.
		if (UIManager.current != this) {return;}

		if (error >= 0)
		{
			HandleError(error);
			return;
		}

		List<object> posts = item.GetList("results");
		if (posts.Count == 0)
		{
			txtNews.text = "There is no news.";
			return;
		}

		StringBuilder list = new StringBuilder();
		for (int i = 0; i < posts.Count; i++)
		{
			Dictionary<string, object> post = (Dictionary<string, object>)posts[i];
			list.AppendLine((string)post["title"]);
			list.AppendLine((string)post["text"]);
		}
		txtNews.text = list.ToString();
	}
}
