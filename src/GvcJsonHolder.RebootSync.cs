/*
 * Resynchronises a running battle with the server. The auto-sync coroutine is stopped and the
 * battle type's initialize_fact state is fetched. Common data and context are then replaced, and
 * the enemies, UI and buttons are rebuilt from them. Auto-sync starts again at the end.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;

public partial class GvcJsonHolder
{
	public IEnumerator RebootSync(bool isNextStage = true)
	{
		StopCoroutine(coroutineAutoSync);
		// A fresh iterator is needed because the stopped one would resume mid-way instead of
		// starting over.
		coroutineAutoSync = autoSync();

		using (Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+battle_type+"/initialize_fact", true))
		{
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data = _container.GetWWW();

			if(_data.error == null)
			{
				JSONObject json = JSONObject.Parse(_data.text);
				// On an unparsable answer, and likewise on a finished battle below, the coroutine
				// leaves before auto-sync is restarted.
				if (json == null)
				{
					this.moveToMypage();
					yield break; 
				}
				this.commonData = json.GetObject("commonData");
				this.context = json.GetObject("afterContext");
				MainClass.IsTransitionMode = false;
				MainClass.IsAnimation = false;
				if (context.GetBoolean("is_battle_finished"))
				{
					MainClass.TransitionEnding();
					yield break;
				}
				this.sortoutDelta(null, true);
				battleData.AllUpdate(context);
				GetSceneData();

				MainClass.EnemyManager.InitEnemies(commonData, context);
				uiObjects.EnemyNameSet(commonData.GetString("enemy_name"));
				uiObjects.StageInfoSet(commonData.GetString("difficulty_text"), commonData.GetString("stage_name"));
				this.StageCount = context.GetString("stage_cnt");
				MainClass.AutoRefresh();

				uiObjects.EnableAllButtons();
				MainClass.EnemyManager.BossHpGage.EnableArtButtons();
				if (isNextStage)
				{
					MainClass.SwitchNextStage.ShowCutout();
				}
			}
			else
			{
				Debug.Log(_data.error);
			}
		}
		StartCoroutine(coroutineAutoSync);
	}
}
