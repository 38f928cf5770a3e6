/*
 * Fills the public instance fields of derived classes from JSON by reflection, matching each JSON
 * key to a field name. Update converts each value by its JSON type into the field's type through
 * assignValueToField, recursing into nested models and arrays. Each assigned name is recorded in
 * fieldList, which HasField reads and Merge relies on. Arrays of models are merged by the field
 * marked with IdentityFieldAttribute, so existing instances are updated in place rather than
 * replaced.
 */
namespace SingleCampaign.Structure
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	
	using Boomlagoon.JSON;
	
	public abstract class JsonBasedModel
	{
		/// <summary>
		/// Cached after the first successful lookup. If no field is marked, it stays null and the
		/// search repeats on every call.
		/// </summary>
		private FieldInfo	   identityField;
		/// <summary>
		/// Names recorded by Update or Merge on this instance. It is null until the first one is
		/// recorded, so Merge skips fields that were never filled.
		/// </summary>
		private List<string> fieldList;
		
		
		/// <summary>
		/// Update runs before the derived constructor body, so any field that body assigns
		/// overwrites the value read from JSON. A null object assigns nothing.
		/// </summary>
		public JsonBasedModel(JSONObject jsonObject)
		{
			this.Update(jsonObject);
		}
		
		
		public JsonBasedModel(JsonBasedModel baseModel)
		{
			this.Merge(baseModel);
		}
		
		
		/// <summary>
		/// Reduces a field value to an int so it can be compared with a JSON value. true gives 1, a
		/// number is truncated (42.9 gives 42), a string or other object gives its hash code, and
		/// null gives 0.
		/// </summary>
		private int calcIdentity(object data)
		{
			var identity = 0;
			if( data == null )
				return identity;
			
			var type = data.GetType();
			if( type == typeof(bool) )
				identity = (bool)data ? 1 : 0;
			else if( type.IsPrimitive )
				identity = (int)Convert.ToDouble(data);
			else
				identity = data.GetHashCode();
				
			return identity;
		}
		
		
		/// <summary>
		/// Follows calcIdentity(object) type by type, so a field holding 7 and a JSON 7, or two
		/// equal strings, give the same identity.
		/// </summary>
		private int calcIdentity(JSONValue data)
		{
			var identity = 0;
			switch( data.Type )
			{
			case JSONValueType.Boolean : identity = data.Boolean ? 1 : 0; break;
			case JSONValueType.Number  : identity = (int)data.Number; break;
			case JSONValueType.String  : identity = data.Str.GetHashCode(); break;
			case JSONValueType.Array   : identity = data.Array.GetHashCode(); break;
			case JSONValueType.Object  : identity = data.Obj.GetHashCode(); break;
			}
			
			return identity;
		}
		
		
		private FieldInfo getIdentityField()
		{
            if( identityField != null )
                return identityField;
			
			foreach( var field in this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public) )
                if( Attribute.GetCustomAttribute(field, typeof(IdentityFieldAttribute)) is IdentityFieldAttribute )
					return identityField = field;
			return null;
		}
		
		public int Identity
		{
			get {
				var field = getIdentityField();
				return field != null ? calcIdentity(field.GetValue(this)) : 0;
			}
		}
		/// <summary>
		/// Null when no field is marked; assignArrayToField leaves such models out of identity
		/// matching.
		/// </summary>
		public string IdentityFieldName
		{
			get {
				var field = getIdentityField();
				return field != null ? field.Name : null;
			}
		}
		
		
		/// <summary>
		/// Primitive fields get zero of their own type, which is false for bool; other types get
		/// null.
		/// </summary>
		private object assignNullValueToField(Type type)
		{
			object value = null;
			if( type.IsPrimitive )
				value = Convert.ChangeType(0, type);
	        return value;
		}
		
		
		private object assignBooleanValueToField(Type type, object memberValue, bool booleanValue)
		{
			if( type.IsPrimitive == false )
				return memberValue;
			return booleanValue;
		}
		
		
		/// <summary>
		/// A DateTime field reads the number as a Unix timestamp converted to local time, and other
		/// non-primitive fields keep their value. Convert.ChangeType rounds to nearest, so 3.7 into
		/// an int field gives 4.
		/// </summary>
		private object assignNumericValueToField(Type type, object memberValue, double numericValue)
		{
			if( type.IsPrimitive == false && memberValue is DateTime )
				return Timecop.UnixTimestampToDateTime((long)numericValue).ToLocalTime();
			else if( type.IsPrimitive == false )
				return memberValue;
			
			return Convert.ChangeType(numericValue, type);
		}
		
		
		/// <summary>
		/// A primitive field keeps its value, so the string "12" never sets an int.
		/// </summary>
		private object assignStringValueToField(Type type, object memberValue, string stringValue)
		{
			if( type.IsPrimitive == false )
				return stringValue;
			return memberValue;
		}
		
		
		/// <summary>
		/// Builds a fresh array, converting each element, when the field holds no array yet or its
		/// elements are not models. Otherwise it merges: each JSON object updates the first unused
		/// existing model with equal Identity or becomes a new model, and unmatched existing models
		/// follow. Example: existing [A id 1, B id 2] with JSON [{id 2}, {id 3}] gives [B updated,
		/// new id 3, A].
		/// </summary>
		private object assignArrayToField(Type type, object memberValue, JSONArray jsonArray)
		{
			if( jsonArray == null )
				return memberValue;
			
			if( type.IsArray == false )
				return memberValue;
			
			var memberType = type.GetElementType();
			if( memberType == null )
				return memberValue;
			
			var list = memberValue as IList;
			if( list == null || memberType.IsSubclassOf(typeof(JsonBasedModel)) == false )
			{
				var datas = Activator.CreateInstance(type, jsonArray.Length) as IList;
				if( datas == null )
					return memberValue;
				
				for( int i=0 ; i<jsonArray.Length ; ++i )
					datas[i] = this.assignValueToField(memberType, datas[i], jsonArray[i]);
				
				return datas;
			}
			else
			{
				if( jsonArray.Length == 0 )
					return memberValue;
				
				var models1 = new ArrayList(list);
				var models2 = new ArrayList();
				
				var models3 = new ArrayList();
				foreach( var value in jsonArray )
				{
					if( value.Type != JSONValueType.Object )
						continue;
					
					var hasModel = false;
					foreach( var _model in models1 )
					{
						var model = _model as JsonBasedModel;
						if( model == null || string.IsNullOrEmpty(model.IdentityFieldName) )
							continue;
						
						// Keeps one existing model from matching twice when the JSON repeats an
						// identity; the repeat becomes a new model.
						if( models3.Contains(model) )
							continue;
						
						if( model.Identity == this.calcIdentity(value.Obj.GetValue(model.IdentityFieldName)) )
						{
							model.Update(value.Obj);
							models3.Add(model);
							hasModel = true;
							break;
						}
					}
					if( hasModel == false )
						models3.Add( Activator.CreateInstance(memberType, value.Obj) );
				}
				
				for( int i=0 ; i<models1.Count ; ++i )
					if( models3.Contains(models1[i]) == false )
						models2.Add(models1[i]);
				
				memberValue = Activator.CreateInstance(type, models3.Count + models2.Count);
				var datas = memberValue as IList;
				
				var index = 0;
				for( int num=0 ; num<models3.Count ; ++num )
					datas[index++] = models3[num];
				
				for( int num=0 ; num<models2.Count ; ++num )
					datas[index++] = models2[num];
				
				return memberValue;
			}
		}
		
		
		/// <summary>
		/// An existing object is updated in place; otherwise the field type needs a constructor
		/// that takes a JSONObject.
		/// </summary>
		private object assignObjectToField(Type type, object memberValue, JSONObject jsonObject)
		{
			if( jsonObject == null )
				return memberValue;
			
			if( memberValue != null )
				return this.updateObject(memberValue, jsonObject);
				
			return Activator.CreateInstance(type, jsonObject);
		}
		
		
		private object assignValueToField(Type type, object memberValue, JSONValue jsonValue)
		{
			object value = null;
			switch( jsonValue.Type )
			{
			case JSONValueType.Null    : value = assignNullValueToField(type); break;
			case JSONValueType.Boolean : value = assignBooleanValueToField(type, memberValue, jsonValue.Boolean); break;
			case JSONValueType.Number  : value = assignNumericValueToField(type, memberValue, jsonValue.Number); break;
			case JSONValueType.String  : value = assignStringValueToField(type, memberValue, jsonValue.Str); break;
			case JSONValueType.Array   : value = assignArrayToField(type, memberValue, jsonValue.Array); break;
			case JSONValueType.Object  : value = assignObjectToField(type, memberValue, jsonValue.Obj); break;
			}
			
			return value;
		}
		
		
		private object updateObject(object memberValue, JSONObject jsonObject)
		{
			if( jsonObject == null )
				return memberValue;
			
			// Keys with no public instance field of that name are ignored. Names are recorded in
			// this model's list only after every value is set.
			var fieldNameList = new List<string>();
			foreach( var pair in jsonObject )
			{
				var field = memberValue.GetType().GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				if( field != null )
				{
					fieldNameList.Add( pair.Key );
					field.SetValue(memberValue, assignValueToField(field.FieldType, field.GetValue(memberValue), pair.Value));
				}
			}
			
			foreach( var value in fieldNameList )
				setFieldIsExist( value );
			
			return memberValue;
		}
		
		
		private void setFieldIsExist(string name)
		{
			if( this.fieldList == null )
				this.fieldList = new List<string>();
			if( this.fieldList.Contains(name) )
				return;
			
			this.fieldList.Add(name);
		}
		
		
		public virtual void Update(JSONObject jsonObject)
		{
			this.updateObject(this, jsonObject);
		}
		
		
		/// <summary>
		/// Copies by field name, so baseModel may be another type. A field is skipped unless
		/// baseModel recorded it and its value is non-null. Arrays and nested models are shared by
		/// reference, not copied.
		/// </summary>
		public virtual void Merge(JsonBasedModel baseModel)
		{
			foreach( var field in this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance) )
			{
                if( baseModel.HasField(field.Name) == false )
					continue;
				
				var baseField = baseModel.GetType().GetField(field.Name);
				if( baseField == null )
					continue;
				
				var value = baseField.GetValue(baseModel);
				if( value == null )
					continue;
				
				field.SetValue(this, value);
				setFieldIsExist(field.Name);
			}
		}
		
		
		/// <summary>
		/// A field left at its constructor default counts as absent.
		/// </summary>
		public bool HasField(string name)
		{
			if( this.fieldList == null || this.fieldList.Count == 0 )
				return false;
			
			foreach( var _name in this.fieldList )
				if( _name == name )
					return true;
			
			return false;
		}
	}
}
