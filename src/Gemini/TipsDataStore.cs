/*
 * Holds fixed tip texts for each battle mode and returns one at random for the mode asked for.
 */
using UnityEngine;

namespace Gemini {
	public class TipsDataStore {

		/// <summary>
		/// Chooses which tip array GetTips draws from.
		/// </summary>
		public enum ETipsTypes
		{
			Solo,
			Gvg,
			Pvp,
			Gvc
		}
		/// <summary>
		/// Each tip carries its own line breaks, so it is shown with the layout written here.
		/// </summary>
		public static readonly string[] SOLO_TIPS = new string[] {
			"進軍では、弱点属性の武将が\nたくさんいると有利になるよ☆\n\n",
			"他の人の進軍に共闘すると\n共闘ガチャ券がもらえるよ♪\n\n",
			"共闘ガチャ券では、強化素材が\n手に入りやすいよ♪たくさん共闘して\nどんどん武将を強化しちゃお☆\n",
			"進軍で同じ敵将を何回も倒すと\n豪華な報酬が手に入るよ♪\n敵将も強くなるけど頑張ろ☆\n",
			"秘境探索でもレベルがアップするよ♪\n上手く活用して効率よく\nレベルを上げよう！\n"
		};

		public static readonly string[] GVG_TIPS = new string[] {
			"気絶したユニットに、HP回復スキルを\n使うと効果が下がるよ！\n気絶する前に回復してあげよ☆\n",
			"攻城モードでは、城HPが少なくなると\n後衛がSPを100消費して\nトドメの大砲を放てるよ！\n",
			"蘇生モードは、前衛の復活が\n早いほど終了が早まるよ☆\n\n",
			"蘇生モードでは、前衛/後衛に関わらず\n前衛ユニットのHPを回復できるよ！\n\n",
			"城HPは、軍団Lvが高いほど\n高くなるよ！合戦で武功を稼いで\n落城を防ごう！\n",
			"城の防御力は、後衛の総防御力と\n軍団員の人数で決まるよ！\n後衛さん強化頑張れ☆\n"
		};

		public static readonly string[] PVP_TIPS = new string[] {
			"敵ユニットを気絶させると\n気絶ボーナスを獲得できるよ☆\n\n",
			"瞬決戦のSPの上限は300だよ!\n残りのSPに気を付けながら戦おう!\n\n",
			"瞬決戦は1対2や1対3などの人数でも\n戦うことができるよ☆\n\n",
			"瞬決戦で勝利するには\nコンボが重要だよ!\nみんなで協力してコンボ数を稼ごう!\n"
		};

		public static readonly string[] GVC_TIPS = new string[] {
			"気絶するとスキルでは回復できず、\n自分自身でしか蘇生できなくなるよ！\n前衛さんが気絶する前に回復してあげてね☆\n",
			"討伐戦では敵をターゲットできるよ☆\n敵の弱点属性となるスキルを積極的に使って\n大ダメージを狙ってね！\n",
			"討伐戦では合戦よりもコンボの重要性が\nすご～く大きくなっているよ☆\nみんなで協力してコンボを積み上げてね！\n",
			"討伐戦ではSPが一定時間ごとに自動回復するよ\n最大値を超えては回復しないから\nたまっていたらどんどん消費しよう！\n",
			"討伐戦では奥義の準備時間や効果時間が\n合戦とは異なるよ！奥義を使って攻略スピードを上げていこう！\n",
			"討伐戦は、最大20人まで参加できるよ\n参加人数が多ければ多いほど戦況が有利になり、攻略スピードが上がるよ☆\n"
		};

		public static string GetTips(ETipsTypes type) {
			// Starts empty and is replaced by the array that matches type.
			string[] tips = new string[0];

			if(type == ETipsTypes.Gvg)
			{
				tips = GVG_TIPS;
			}
			else if (type == ETipsTypes.Pvp)
			{
				tips = PVP_TIPS;
			}
			else if (type == ETipsTypes.Solo)
			{
				tips = SOLO_TIPS;
			}
			else if (type == ETipsTypes.Gvc)
			{
				tips = GVC_TIPS;
			}
			else
			{
				Debug.LogError("invalid tip type is "+type);
			}

			// Unity's integer Random.Range excludes the upper bound, so r is a valid index from 0
			// to Length-1. The four PvP tips, for example, give 0 to 3.
			int r = Random.Range(0, tips.Length);
			return tips[r];
		}
	}
}
