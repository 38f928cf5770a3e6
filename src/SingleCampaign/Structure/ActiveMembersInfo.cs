/*
 * Keeps the party for a multiplayer battle: full_players maps usolo_battle_user_data_id to each
 * member's info, while active_member_uuids lists the uuids of members still connected.
 * UpdateMembersInfo fills or merges the map and then resolves me, the local user's entry, from the
 * main view data. Members missing from active_member_uuids are acted for by WorkAutoPlayers on a
 * tick schedule, and DisconnectApply moves a member into that group and raises OnDisconnectMember.
 * PostAutoChatMessage gathers members' canned messages of one category and raises
 * OnPostChatMessageTiming, but only on the master client.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SingleCampaign.Structure {
	/// <summary>
	/// マルチプレイ時のメンバー情報の管理を行います
	/// </summary>
	public class ActiveMembersInfo
	{
		/// <summary>
		/// Upper bound on members taken when the map is first filled; further entries in that array
		/// are ignored.
		/// </summary>
		public const int MAX_MEMBER_FULLCOUNT = 5;
		
		/// <summary>
		/// Keys are doubles, so int ids passed to lookups are widened to double before comparison.
		/// </summary>
		public Dictionary<double, MemberInfo> full_players{get; private set;}
		
		public MemberInfo me{get; private set;}
		
		/// <summary>
		/// uuids of connected members; a member in full_players whose uuid is absent here is acted
		/// for automatically.
		/// </summary>
		public string[] active_member_uuids{get; set;}
		
		
		private Action<MemberInfo> onDisconnectMember;
		public event Action<MemberInfo> OnDisconnectMember
		{
			add
			{
				onDisconnectMember += value;
			}
			remove
			{
				onDisconnectMember -= value;
			}
		}


		/// <summary>
		/// Values are compared against the category of each MessageInfo in a member's auto_messages
		/// by PostAutoChatMessage.
		/// </summary>
		public enum EAutoMessageCategories {
			StartGreeting		= 1,
			JoinGreeting		= 2,
			WaveClear			= 3,
			ReadySamkinAttack	= 4,
			NearDeath			= 5,
			Dead				= 6,
			Heal				= 7,
			Buff				= 8,
			QuestClear			= 9
		}

		private Action<PostMessageCommandInfo[]> onPostChatMessageTiming;
		public event Action<PostMessageCommandInfo[]> OnPostChatMessageTiming
		{
			add
			{
				onPostChatMessageTiming += value;
			}
			remove
			{
				onPostChatMessageTiming -= value;
			}
		}

		public ActiveMembersInfo(string[] membersUuid){
			active_member_uuids = membersUuid;
			full_players = new Dictionary<double, MemberInfo>();
		}
		
		//バトル中のactive_membersをクリア
		public void ClearActiveMembers(){
			if(full_players == null)return;
			
			full_players.Clear();
		}

		public void UpdateMembersInfo(MemberInfo[] members){
			// An empty map is filled from scratch, up to five members; otherwise known ids are
			// merged in place and unknown ids are added.
			if(full_players == null || full_players.Count <= 0){
				setActivePlayers(members);
			}else{
				foreach(MemberInfo member in members){
					if(full_players.ContainsKey(member.usolo_battle_user_data_id)){
						//statuses情報をクリア
						full_players[member.usolo_battle_user_data_id].statuses = null;
						
						// The stored instance stays the same object and is refreshed from the
						// incoming member's JSON.
						full_players[member.usolo_battle_user_data_id].Update(member.OriginalJsonObject);
					}else{
						full_players.Add(member.usolo_battle_user_data_id, member);
					}
				}
			}

			MemberInfo self;
			// me is looked up again on every update; if the local user's id is absent it becomes
			// null and an error is logged.
			full_players.TryGetValue(UsoloDataStore.Instance.GetModel<MainViewInfo>().user.usolo_battle_user_data_id, out self);
			me = self;
			if(me == null)
			{
				Debug.LogError("自身のmember情報が欠落しました");
			}
		}
		
		public void UpdateMembersInfo(MemberInfo member)
		{
			// Goes through the array path, so a single member sent to an empty map becomes its
			// only entry.
			UpdateMembersInfo(new MemberInfo[]{member});
		}

		public bool HasMember(string uuid)
		{
			if(full_players == null){return false;}

			foreach(MemberInfo m in full_players.Values){
				if (m.uuid == uuid){
					return true;
				}
			}
			return false;
		}

		public bool HasMember(double usolo_battle_user_id)
		{
			foreach(double id in full_players.Keys){
				if (id == usolo_battle_user_id){
					return true;
				}
			}
			return false;
		}

		public MemberInfo FindByUUID(string uuid)
		{
			foreach(MemberInfo member in full_players.Values){
				if (member.uuid == uuid){
					return member;
				}
			}
			Debug.LogError("uuidが" + uuid + "のユーザーはfull_membersにいないよ！");
			// Returns null after logging when no member has the uuid.
			return null;
		}
		
		// usolo_battle_user_data_idからメンバー情報を取得
		public MemberInfo GetMemberInfoById(int usolo_battle_user_data_id){
			if(full_players == null || full_players.Count == 0)return null;
			if(!full_players.ContainsKey(usolo_battle_user_data_id))return null;
			return full_players[usolo_battle_user_data_id];
		}

		public void DisconnectApply(string uuid)
		{
			// Only the first matching uuid is removed; an unknown uuid leaves the list unchanged,
			// but the event still fires.
			foreach(string tmp in active_member_uuids)
			{
				if(tmp == uuid)
				{
					var uuidList = new List<string>(active_member_uuids);
					uuidList.Remove(tmp);
					active_member_uuids = uuidList.ToArray();
					break;
				}
			}

			if(onDisconnectMember != null)
			{
				// FindByUUID runs only when a handler is attached, and the handler receives null
				// if the uuid is unknown.
				var disconnectMemberModel = FindByUUID(uuid);
				onDisconnectMember(disconnectMemberModel);
			}
		}
		
		public void WorkAutoPlayers(double tickCount, Action<MemberInfo[]> attackAction)
		{
			if(full_players == null)return;
			
			List<MemberInfo> list = new List<MemberInfo>();
			
			foreach(MemberInfo member in full_players.Values)
			{
				//プレイヤーのuuidとactive_membersの照合
				if(Array.IndexOf(active_member_uuids, member.uuid) == -1){
					if(member.hp <= 0) {
						Debug.LogWarning("hp info is zero, skip to act offline user. user= " + member.usolo_battle_user_data_id + "_" + member.role_level + "_" + member.hp);
						continue;//フル編成されたプレイヤーはHPが0になると攻撃しない
					}
						
					int action_interval = member.auto_action_interval;

					if(AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>() != null
						&& AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>().HasTargetMemberStateAction(member.usolo_battle_user_data_id))
					{
						action_interval = (int)AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>().GetProcessedMemberSkillActionInterval(member.usolo_battle_user_data_id, member.auto_action_interval);
					}
					
					// Same schedule as enemies: interval 4 selects the member at ticks 4, 8 and
					// 12; attackAction is called even with an empty array.
					if(tickCount % action_interval == 0){
						list.Add(member);
					}
				}
			}
			attackAction(list.ToArray());
		}
		
		//フルプレイヤーズをリストにして返す
		public MemberInfo[] GetFullPlayersArray(){
			var list = new List<MemberInfo>(full_players.Values);
			return list.ToArray();
		}

		public bool IsActive(int usolo_user_data_id){
			// キー検索は注意すべし
			MemberInfo member;
			// The int id is widened to the double key; a missing entry leaves member null and
			// falls to the error path.
			full_players.TryGetValue(usolo_user_data_id, out member);

			if(member == null || member.uuid == null){
				Debug.LogError("undefined usolo_user_data_id = " + usolo_user_data_id);
				return false;
			}

			foreach(string uuid in active_member_uuids)
			{
				if(member.uuid == uuid)
				{
					return true;
				}
			}
			return false;
		}

		public void PostAutoChatMessage(int categoryId, double[] targetUserDataId = null){
			if(onPostChatMessageTiming == null)return;

			// マスタークライアントのみに制御を移す
			if(!MasterClientObserver.Instance.IsMasterClient){
				return;
			}

			MemberInfo past_member = this.me;

			List<PostMessageCommandInfo> messageInfo = new List<PostMessageCommandInfo>();

			foreach(MemberInfo member in this.full_players.Values){
				if(member.auto_messages == null || member.auto_messages.Length == 0)continue;

				foreach(MessageInfo m_info in member.auto_messages){
					if(m_info.category == categoryId){
						// With targetUserDataId given, members whose id is not in it are skipped;
						// null means every member.
						if(targetUserDataId != null && Array.IndexOf(targetUserDataId, member.usolo_battle_user_data_id) == -1)continue;

						// One entry per matching message, so a member with two messages of the
						// category contributes two.
						messageInfo.Add(new PostMessageCommandInfo(m_info, member));
					}
				}
			}
			
			// Subscribers are not called when nothing matched.
			if(messageInfo.Count <= 0){return;}

			onPostChatMessageTiming(messageInfo.ToArray());
		}
		
		//パーティ全員の生存チェック
		public bool IsDeadAll(){
			// An empty party also counts as all dead.
			foreach(MemberInfo member in this.full_players.Values)
			{
				if(member.hp > 0){
					return false;
				}
			}
			return true;
		}

		//バトル中活動しているメンバーの情報をセットする
		private void setActivePlayers(MemberInfo[] members){
			full_players = full_players ?? new Dictionary<double, MemberInfo>();

			int checkNum = 0;
			foreach(MemberInfo member in members){
				// The counter advances before the null check, so null entries also use up one of
				// the five slots: with [A, null, B, C, D, E] only A, B, C and D are added.
				checkNum++;
				if(checkNum > MAX_MEMBER_FULLCOUNT){
					break;
				}
				if(member == null)
				{
					Debug.LogError("noting usolo_battle_user_data_id data");
					continue;
				}
				
				// A repeated id throws ArgumentException.
				full_players.Add(member.usolo_battle_user_data_id, member);
			}
		}
	}
}
