/*
 * Battle state of one member, merged into arrays by uuid. It keeps the JSONObject it was built
 * from.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class MemberInfo : JsonBasedModel
	{
		[IdentityFieldAttribute] public string		uuid;
							public int          uid;
							public string       name;
							public int          role_mst_id;
							public int          role_level;
							public int          usolo_battle_user_data_id;
							public int          job_mst_id;
							public int          job_attack_effect;
							public int          max_hp;
							public int          hp;
							public int          max_sp;
							public int          sp;
							public double       sp_regain;
							public StatusInfo[] statuses;
							public double       uattack_gage;
							public UattackCardInfo[]   uattack_cards;
							public int		    auto_action_interval;
							public int 			damage;
							public double 			recovery_hp;
							public int special_charactor_effect;
              public MessageInfo[] auto_messages;
		
		
		public MemberInfo(JSONObject memberInfoObj)
		:	base(memberInfoObj)
		{
            // OriginalJsonObject is a property, not a field, so Update and Merge never touch it;
            // it stays the object given here.
            this.OriginalJsonObject = memberInfoObj;
        }


        /// <summary>
        /// Merge copies only the fields the source recorded, and the stored JSON is then shared by
        /// reference.
        /// </summary>
        public MemberInfo(MemberInfo baseModel) :
            base(baseModel)
        {
            this.OriginalJsonObject = baseModel.OriginalJsonObject;
        }

        public JSONObject OriginalJsonObject
        {
            get;
            private set;
        }
	}
}
