// Stand-in for PowerPoint (Microsoft.Office.Interop.PowerPoint); PowerPoint can't run here, see README.md.
// Action settings (a:hlinkClick / a:hlinkHover of a shape) and animation effects (the slide's p:timing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public enum PpMouseActivation { ppMouseClick = 1, ppMouseOver = 2 }
	public enum PpActionType { ppActionMixed = -2, ppActionNone = 0, ppActionNextSlide = 1, ppActionPreviousSlide = 2, ppActionFirstSlide = 3, ppActionLastSlide = 4,
		ppActionLastSlideViewed = 5, ppActionEndShow = 6, ppActionHyperlink = 7, ppActionRunMacro = 8, ppActionRunProgram = 9, ppActionNamedSlideShow = 10, ppActionOLEVerb = 11, ppActionPlay = 12 }
	public enum PpSoundEffectType { ppSoundEffectsMixed = -2, ppSoundNone = 0, ppSoundStopPrevious = 1, ppSoundFile = 2 }
	public enum PpAdvanceMode { ppAdvanceModeMixed = -2, ppAdvanceOnClick = 1, ppAdvanceOnTime = 2 }
	public enum PpAfterEffect { ppAfterEffectMixed = -2, ppAfterEffectNothing = 0, ppAfterEffectHide = 1, ppAfterEffectDim = 2, ppAfterEffectHideOnClick = 3 }
	public enum PpChartUnitEffect { ppAnimateChartMixed = -2, ppAnimateBySeries = 1, ppAnimateByCategory = 2 }
	public enum PpEntryEffect { ppEffectMixed = -2, ppEffectNone = 0 }
	public enum PpTextLevelEffect { ppAnimateLevelMixed = -2, ppAnimateLevelNone = 0 }
	public enum PpTextUnitEffect { ppAnimateUnitMixed = -2, ppAnimateByParagraph = 0, ppAnimateByWord = 1, ppAnimateByCharacter = 2 }

	public class ActionSettings
	{
		readonly Shape shape;
		internal ActionSettings(Shape shape) { this.shape = shape; }
		public ActionSetting Item(PpMouseActivation Index)
		{
			return new ActionSetting(shape, Index == PpMouseActivation.ppMouseClick ? "hlinkClick" : "hlinkHover");
		}
	}

	/// <summary>One mouse action of a shape, kept in the a:hlinkClick or a:hlinkHover of its p:cNvPr.</summary>
	public class ActionSetting
	{
		readonly Shape shape;
		readonly string name;
		static readonly string[] jumps = { "", "nextslide", "previousslide", "firstslide", "lastslide", "lastslideviewed", "endshow" };
		static readonly Dictionary<PpActionType, string> actions = new Dictionary<PpActionType, string> {
			{ PpActionType.ppActionRunMacro, "ppaction://macro" }, { PpActionType.ppActionRunProgram, "ppaction://program" },
			{ PpActionType.ppActionNamedSlideShow, "ppaction://customshow" }, { PpActionType.ppActionOLEVerb, "ppaction://ole" } };

		internal ActionSetting(Shape shape, string name) { this.shape = shape; this.name = name; }

		internal XElement Link(bool create)
		{
			XElement l = shape.CNvPr.Element(Package.A + name);
			if (l == null && create)
			{
				l = new XElement(Package.A + name, new XAttribute(Package.R + "id", ""));
				XElement before = name == "hlinkClick" ? shape.CNvPr.Elements().FirstOrDefault() : shape.CNvPr.Element(Package.A + "extLst");
				if (before != null) before.AddBeforeSelf(l); else shape.CNvPr.Add(l);
			}
			return l;
		}

		internal Sheet Sheet { get { return shape.Sheet; } }

		public PpActionType Action
		{
			get
			{
				XElement l = Link(false);
				if (l == null) return PpActionType.ppActionNone;
				string action = (string)l.Attribute("action") ?? "";
				int jump = Array.IndexOf(jumps, action.StartsWith("ppaction://hlinkshowjump?jump=") ? action.Substring(30) : "?");
				if (jump > 0) return (PpActionType)jump;
				foreach (KeyValuePair<PpActionType, string> a in actions) if (action.StartsWith(a.Value)) return a.Key;
				if (action == "" && (string)l.Attribute(Package.R + "id") == "") return PpActionType.ppActionNone;
				return action == "ppaction://noaction" ? PpActionType.ppActionNone : PpActionType.ppActionHyperlink;
			}
			set
			{
				if (value == Action) return;
				if (value == PpActionType.ppActionNone) { XElement l = Link(false); if (l != null && l.Element(Package.A + "snd") == null) l.Remove(); return; }
				XElement link = Link(true);
				link.SetAttributeValue(Package.R + "id", "");
				link.SetAttributeValue("action", (int)value > 0 && (int)value < jumps.Length ? "ppaction://hlinkshowjump?jump=" + jumps[(int)value]
					: actions.ContainsKey(value) ? actions[value] : null);
			}
		}

		/// <summary>
		/// Kept only on this object and never written to the file. ActionSettings.Item builds a new
		/// ActionSetting on each call, so a value set here is gone by the next call. PowerPoint, by
		/// contrast, keeps it with the shape's action. ShowAndReturn and SlideShowName below behave
		/// the same way.
		/// </summary>
		public string ActionVerb { get; set; }
		public MsoTriState AnimateAction
		{
			get { XElement l = Link(false); return l != null && (string)l.Attribute("highlightClick") == "1" ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
			set { XElement l = Link(value == MsoTriState.msoTrue); if (l != null) l.SetAttributeValue("highlightClick", value == MsoTriState.msoTrue ? "1" : null); }
		}
		public MsoTriState ShowAndReturn { get; set; }
		public string SlideShowName { get; set; }
		public Hyperlink Hyperlink { get { return new Hyperlink(this); } }
		public SoundEffect SoundEffect { get { return new SoundEffect(this); } }
	}

	/// <summary>A link to an address (an external relationship) or to a slide ("id,index,title").</summary>
	public class Hyperlink
	{
		readonly ActionSetting setting;
		internal Hyperlink(ActionSetting setting) { this.setting = setting; }

		string Rel { get { XElement l = setting.Link(false); return l == null ? "" : (string)l.Attribute(Package.R + "id") ?? ""; } }
		Package Pkg { get { return setting.Sheet.Pkg; } }

		public string Address
		{
			get { return Rel == "" ? "" : Pkg.ExternalTarget(setting.Sheet.Part, Rel) != null && Pkg.Target(setting.Sheet.Part, Rel) == null ? Pkg.ExternalTarget(setting.Sheet.Part, Rel) : ""; }
			set
			{
				if (string.IsNullOrEmpty(value)) return;
				setting.Link(true).SetAttributeValue(Package.R + "id", Pkg.AddRel(setting.Sheet.Part, "hyperlink", value, true));
			}
		}

		public string SubAddress
		{
			get
			{
				string target = Rel == "" ? null : Pkg.Target(setting.Sheet.Part, Rel);
				Presentation pres = setting.Sheet.Pres;
				foreach (Slide s in pres.Slides)
					if (s.Sheet.Part == target) return s.IdElement.Attribute("id").Value + "," + pres.Slides.IndexOf(s) + ",";
				return "";
			}
			set
			{
				if (string.IsNullOrEmpty(value)) return;
				string id = value.Split(',')[0];
				foreach (Slide s in setting.Sheet.Pres.Slides)
					if (s.IdElement.Attribute("id").Value == id)
					{
						XElement l = setting.Link(true);
						l.SetAttributeValue(Package.R + "id", Pkg.AddRel(setting.Sheet.Part, "slide", s.Sheet.Part, false));
						l.SetAttributeValue("action", "ppaction://hlinksldjump");
					}
			}
		}

		public string ScreenTip
		{
			get { XElement l = setting.Link(false); return l == null ? "" : (string)l.Attribute("tooltip") ?? ""; }
			set { XElement l = setting.Link(!string.IsNullOrEmpty(value)); if (l != null) l.SetAttributeValue("tooltip", string.IsNullOrEmpty(value) ? null : value); }
		}
		/// <summary>
		/// EmailSubject, TextToDisplay and ShowAndReturn live only on this Hyperlink.
		/// ActionSetting.Hyperlink makes a new one on each read, so a value set here is lost at
		/// once, whereas PowerPoint keeps these with the link.
		/// </summary>
		public string EmailSubject { get; set; }
		public string TextToDisplay { get; set; }
		public MsoTriState ShowAndReturn { get; set; }
		public MsoHyperlinkType Type { get { return MsoHyperlinkType.msoHyperlinkShape; } }
	}

	/// <summary>The a:snd of an action. Sounds are known by name once seen, as PowerPoint knows its sound list.</summary>
	public class SoundEffect
	{
		readonly ActionSetting setting;
		static readonly Dictionary<string, XElement> known = new Dictionary<string, XElement>();
		internal SoundEffect(ActionSetting setting) { this.setting = setting; }

		XElement Snd { get { XElement l = setting.Link(false); return l == null ? null : l.Element(Package.A + "snd"); } }

		public string Name
		{
			get
			{
				XElement snd = Snd;
				if (snd == null) return "";
				known[(string)snd.Attribute("name")] = new XElement(snd);
				return (string)snd.Attribute("name");
			}
			set
			{
				XElement snd;
				if (string.IsNullOrEmpty(value) || !known.TryGetValue(value, out snd) || Snd != null) return;
				setting.Link(true).AddFirst(new XElement(snd));
			}
		}

		public PpSoundEffectType Type
		{
			get { return Snd == null ? PpSoundEffectType.ppSoundNone : PpSoundEffectType.ppSoundFile; }
			// Only ppSoundNone does anything here, and only when a sound is present. Other values
			// are ignored, where PowerPoint switches the action's sound to match.
			set { if (value == PpSoundEffectType.ppSoundNone && Snd != null) Snd.Remove(); }
		}
	}

	/// <summary>The slide's animation: p:timing, with its main sequence and the sequences triggered by shapes.</summary>
	public class TimeLine
	{
		readonly Sheet sheet;
		internal TimeLine(Sheet sheet) { this.sheet = sheet; }

		XElement Timing { get { return sheet.Root == null ? null : sheet.Root.Element(Package.P + "timing"); } }

		IEnumerable<XElement> Seqs(string kind)
		{
			XElement t = Timing;
			return t == null ? Enumerable.Empty<XElement>() : t.Descendants(Package.P + "seq").Where(s => (string)s.Element(Package.P + "cTn").Attribute("nodeType") == kind);
		}

		public Sequence MainSequence { get { return new Sequence(sheet, Seqs("mainSeq").FirstOrDefault()); } }
		public Sequences InteractiveSequences { get { return new Sequences(Seqs("interactiveSeq").Select(s => new Sequence(sheet, s)).ToList()); } }

		/// <summary>A deleted shape takes its effects, and the sequences it triggers, with it.</summary>
		internal void Forget(int id)
		{
			XElement t = Timing;
			if (t == null) return;
			string spid = id.ToString();
			foreach (XElement seq in Seqs("interactiveSeq").Where(s => Sequence.Trigger(s) == spid).ToList()) seq.Remove();
			foreach (XElement e in t.Descendants(Package.P + "par").Where(Sequence.IsEffect).Where(e => Sequence.Target(e) == spid).ToList()) e.Remove();
			t.Descendants(Package.P + "bldP").Where(b => (string)b.Attribute("spid") == spid).Remove();
			Sequence.Prune(t);
		}
	}

	public class Sequences : IEnumerable
	{
		readonly List<Sequence> list;
		internal Sequences(List<Sequence> list) { this.list = list; }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class Sequence : IEnumerable
	{
		readonly Sheet sheet;
		readonly XElement seq;
		internal Sequence(Sheet sheet, XElement seq) { this.sheet = sheet; this.seq = seq; }

		internal static bool IsEffect(XElement par) { XElement c = par.Element(Package.P + "cTn"); return c != null && c.Attribute("presetClass") != null; }
		internal static string Target(XElement par) { XElement t = par.Descendants(Package.P + "spTgt").FirstOrDefault(); return t == null ? null : (string)t.Attribute("spid"); }
		internal static IEnumerable<XElement> TriggerTargets(XElement seq)
		{
			return seq.Element(Package.P + "cTn").Elements(Package.P + "stCondLst").Concat(seq.Elements(Package.P + "nextCondLst")).Concat(seq.Elements(Package.P + "prevCondLst"))
				.Descendants(Package.P + "spTgt");
		}
		internal static string Trigger(XElement seq) { XElement t = TriggerTargets(seq).FirstOrDefault(); return t == null ? null : (string)t.Attribute("spid"); }

		/// <summary>Drops the time nodes left with no children, and the timing once it is empty.</summary>
		internal static void Prune(XElement timing)
		{
			List<XElement> empty;
			while ((empty = timing.Descendants(Package.P + "childTnLst").Where(c => !c.HasElements).ToList()).Count > 0)
				foreach (XElement c in empty)
				{
					XElement node = c.Parent.Parent;
					if (node.Parent == timing.Element(Package.P + "tnLst")) { timing.Remove(); return; }
					node.Remove();
				}
		}

		List<Effect> Effects { get { return seq == null ? new List<Effect>() : seq.Descendants(Package.P + "par").Where(IsEffect).Select(e => new Effect(sheet, e, seq)).ToList(); } }

		public int Count { get { return Effects.Count; } }
		public Effect Item(int Index) { return Effects[Index - 1]; }
		public IEnumerator GetEnumerator() { return Effects.GetEnumerator(); }

		/// <summary>A copy of the effect, with new time node ids, beside the effect it copies.</summary>
		public Effect Clone(Effect Effect, int Index)
		{
			// Index is ignored, and the copy always goes right after the effect it copies.
			// PowerPoint puts it at Index instead, or at the end for -1.
			XElement copy = new XElement(Effect.Par);
			int id = seq.Ancestors(Package.P + "timing").Single().Descendants(Package.P + "cTn").Max(c => (int)c.Attribute("id"));
			foreach (XElement c in copy.DescendantsAndSelf(Package.P + "cTn")) c.SetAttributeValue("id", ++id);
			Effect.Par.AddAfterSelf(copy);
			return new Effect(sheet, copy, seq);
		}
	}

	public class Effect
	{
		readonly Sheet sheet;
		internal readonly XElement Par;
		internal readonly XElement Seq;
		internal Effect(Sheet sheet, XElement par, XElement seq) { this.sheet = sheet; Par = par; Seq = seq; }

		internal Shape Find(string spid)
		{
			XElement c = spid == null ? null : sheet.Tree.Descendants(Package.P + "cNvPr").FirstOrDefault(x => (string)x.Attribute("id") == spid);
			return c == null ? null : sheet.Wrap(c.Parent.Parent);
		}

		public Shape Shape
		{
			get { return Find(Sequence.Target(Par)); }
			set { foreach (XElement t in Par.Descendants(Package.P + "spTgt")) t.SetAttributeValue("spid", value.Id); }
		}

		public string DisplayName
		{
			get { Shape s = Shape; return (s == null ? "" : s.Name + ": ") + (string)Par.Element(Package.P + "cTn").Attribute("presetClass"); }
		}

		public Timing Timing { get { return new Timing(this); } }

		/// <summary>Plays this effect with the given one, right after it.</summary>
		public void MoveAfter(Effect Effect)
		{
			if (Par == Effect.Par || Effect.Par.NextNode == Par) return;
			Par.Remove();
			Effect.Par.AddAfterSelf(Par);
			XElement timing = Effect.Par.Ancestors(Package.P + "timing").FirstOrDefault();
			if (timing != null) Sequence.Prune(timing);
		}
	}

	public class Timing
	{
		readonly Effect effect;
		internal Timing(Effect effect) { this.effect = effect; }

		/// <summary>The shape whose click starts the effect's interactive sequence; null in the main sequence.</summary>
		public Shape TriggerShape
		{
			get { return effect.Find(Sequence.Trigger(effect.Seq)); }
			set
			{
				if (value == null) return;
				foreach (XElement t in Sequence.TriggerTargets(effect.Seq)) t.SetAttributeValue("spid", value.Id);
			}
		}
	}

	/// <summary>The animation settings of PowerPoint 2000 and earlier, kept by the stand-in.</summary>
	public class AnimationSettings
	{
		readonly ColorFormat dim = new ColorFormat(null);
		readonly PlaySettings play = new PlaySettings();
		internal AnimationSettings() { }
		/// <summary>
		/// None of these settings, nor those of PlaySettings, reach the slide's XML; they only hold
		/// what was last set. PowerPoint turns them into animation effects on the slide.
		/// </summary>
		public PpAdvanceMode AdvanceMode { get; set; }
		public float AdvanceTime { get; set; }
		public PpAfterEffect AfterEffect { get; set; }
		public MsoTriState Animate { get; set; }
		public MsoTriState AnimateBackground { get; set; }
		public MsoTriState AnimateTextInReverse { get; set; }
		public int AnimationOrder { get; set; }
		public PpChartUnitEffect ChartUnitEffect { get; set; }
		public PpEntryEffect EntryEffect { get; set; }
		public PpTextLevelEffect TextLevelEffect { get; set; }
		public PpTextUnitEffect TextUnitEffect { get; set; }
		public ColorFormat DimColor { get { return dim; } }
		public PlaySettings PlaySettings { get { return play; } }
	}

	public class PlaySettings
	{
		internal PlaySettings() { }
		public string ActionVerb { get; set; }
		public MsoTriState HideWhileNotPlaying { get; set; }
		public MsoTriState LoopUntilStopped { get; set; }
		public MsoTriState PauseAnimation { get; set; }
		public MsoTriState PlayOnEntry { get; set; }
		public MsoTriState RewindMovie { get; set; }
		public int StopAfterSlides { get; set; }
	}
}
