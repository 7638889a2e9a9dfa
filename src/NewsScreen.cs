using System.Text;
using TMPro;

/// <summary>
/// Screen for the news state: lists the rows of Data.news, one a line, and marks the news as read
/// when it opens. Back returns to the screen it came from.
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

		StringBuilder list = new StringBuilder();
		for (int i = 0; i < Data.news.Length; i++)
		{
			list.AppendLine(Data.news[i].copy);
		}
		txtNews.text = list.ToString();

		// Seeing the list reads every item, so the home badge and the critical-news popup clear.
		Settings.newsUnreadCount = 0;
		Settings.newsHasCritical = false;

		SetNextButtonVisibility(false);
		SetBackButtonVisibility(true);
	}
}
