/*
 * Loads every Mission asset under the Resources folder "items" and writes them as XML to the
 * user's Personal folder, replacing any earlier file. DjangoExport runs on Awake and writes
 * missions.xml as django-objects records, each keyed by the mission's asset name, with its text,
 * prerequisites and follow-up stored as named field elements. Export writes the same data to
 * test.xml in a plainer nested layout when it is called. Both rebuild the missions list on every
 * call, skip empty text and null prerequisite entries, and write fields in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;

using UnityEngine;

public class MissionExporter : MonoBehaviour
{

	public List<Mission> missions = new List<Mission>();

	
	public virtual void Awake ()
	{
		// The export runs every time this component awakes.
		DjangoExport();
	}
	
	public virtual void DjangoExport ()
	{
		// find all missions
		missions = new List<Mission>();
		// The type filter keeps only Mission objects, and the list order follows what LoadAll
		// returns.
		foreach(Mission m in Resources.LoadAll("items", typeof(Mission)))
		  missions.Add(m);
		
		string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		// write it all to a file
		XmlTextWriter output = new XmlTextWriter( path + "/missions.xml", System.Text.Encoding.UTF8);
		output.Formatting = Formatting.Indented;
		
		// No WriteStartDocument call is made, so the file has no XML declaration and starts with
		// this root element.
		output.WriteStartElement("django-objects");
		output.WriteAttributeString("version", "1.0");
		
		foreach(Mission mi in missions)
		{
			output.WriteStartElement("object");
			// The asset name is the primary key, and prerequisites and follow-ups refer to
			// missions by that same name.
			output.WriteAttributeString("pk", mi.name);
			output.WriteAttributeString("model", "missions.mission");
			
			// A null or empty display name leaves the field out of the record.
			if(!string.IsNullOrEmpty(mi.displayName) && mi.displayName != "")
			{
				output.WriteStartElement("field");
				output.WriteAttributeString("name", "displayName");
				output.WriteString(mi.displayName);
				output.WriteEndElement();
			}
			
			if(mi.prereqs != null && mi.prereqs.Length != 0)
			{
				output.WriteStartElement("field");
				output.WriteAttributeString("name", "prereq");
				// Null prerequisite slots are skipped, so an array that holds only nulls still
				// produces an empty prereq field.
				foreach(Mission p in mi.prereqs)
				{
					if(!p) continue;
					
					// Each prerequisite is written as a nested object that carries only its pk.
					output.WriteStartElement("object");
					output.WriteAttributeString("pk", p.name);
					output.WriteEndElement();
				}
				output.WriteEndElement();
			}
	
			if(!string.IsNullOrEmpty(mi.flavorText) && mi.flavorText != "")
			{
				output.WriteStartElement("field");
				output.WriteAttributeString("name", "flavorText");
				output.WriteString(mi.flavorText);
				output.WriteEndElement();
			}
			
			// The objective text comes from the Item component on the same object, not from the
			// Mission.
			Item item = mi.GetComponent<Item>();
			
			if(!string.IsNullOrEmpty(item.description) && item.description != "")
			{
				output.WriteStartElement("field");
				output.WriteAttributeString("name", "objectiveText");
				output.WriteString(item.description);
				output.WriteEndElement();
			}

			if(!string.IsNullOrEmpty(mi.completionHint) && mi.completionHint != "")
			{
				output.WriteStartElement("field");
				output.WriteAttributeString("name", "completionHint");
				output.WriteString(mi.completionHint);
				output.WriteEndElement();
			}
			
			// Unity's object test treats a missing or destroyed follow-up as false, and the field
			// is then left out.
			if(mi.followupMission)
			{
				output.WriteStartElement("field");
				output.WriteAttributeString("name", "followupMission");
				output.WriteString(mi.followupMission.name);
				output.WriteEndElement();
			}
			
			output.WriteEndElement();
		}
		

		
		output.WriteEndElement();
		
		
		
		// Close flushes the writer and releases the file; without it the XML could be cut short.
		output.Close();
	}
	
	public virtual void Export ()
	{
		// find all missions
		missions = new List<Mission>();
		foreach(Mission m in Resources.LoadAll("items", typeof(Mission)))
		  missions.Add(m);
		
		string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		// write it all to a file
		XmlTextWriter output = new XmlTextWriter( path + "/test.xml", System.Text.Encoding.UTF8);
		output.Formatting = Formatting.Indented;
		
		// Here the root is "missions", the display name is an attribute, and each prerequisite is
		// a separate child element.
		output.WriteStartElement("missions");
		
		foreach(Mission m in missions)
		{
			output.WriteStartElement("mission");
			output.WriteAttributeString("name", m.name);
			
			if(!string.IsNullOrEmpty(m.displayName) && m.displayName != "")
			{
				output.WriteAttributeString("displayName", m.displayName);
			}
			
			if(m.prereqs != null && m.prereqs.Length != 0)
			{
				foreach(Mission p in m.prereqs)
				{
					if(!p) continue;
					
					output.WriteStartElement("prereq");
					output.WriteAttributeString("name", p.name);
					output.WriteEndElement();
				}
			}
	
			if(!string.IsNullOrEmpty(m.flavorText) && m.flavorText != "")
			{
				output.WriteStartElement("flavorText");
				output.WriteString(m.flavorText);
				output.WriteEndElement();
			}
			
			Item item = m.GetComponent<Item>();
			
			if(!string.IsNullOrEmpty(item.description) && item.description != "")
			{
				output.WriteStartElement("objectiveText");
				output.WriteString(item.description);
				output.WriteEndElement();
			}

			if(!string.IsNullOrEmpty(m.completionHint) && m.completionHint != "")
			{
				output.WriteStartElement("completionHint");
				output.WriteString(m.completionHint);
				output.WriteEndElement();
			}
			
			if(m.followupMission)
			{
				output.WriteStartElement("followupMission");
				// The follow-up is stored as a name attribute, not as element text as in the
				// django layout.
				output.WriteAttributeString("name", m.followupMission.name);
				output.WriteEndElement();
			}
			
			output.WriteEndElement();
		}
		

		
		output.WriteEndElement();
		
		
		
		output.Close();
		
	}

	public virtual void Main()
	{
	}

}
