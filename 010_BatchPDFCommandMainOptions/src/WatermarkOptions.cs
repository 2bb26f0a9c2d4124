/*
 * Holds the command-line options shared by watermark verbs. Opacity is stored as a fraction, and
 * the position text is parsed into _position. Actor then turns the layout, position and foreground
 * flag into the mark option of the actor.
 */
using System;
using BatchPDFCommand.Core;
using CommandLine;
using System.Linq;

namespace BatchPDFCommand.Main.Options
{
	internal class WatermarkOptions<TActor> : CommonOptions<TActor> where TActor : Marker, new()
	{
		/// <summary>
		/// Opacity as a fraction with no upper bound: "--opacity 40" stores 0.4, and 150 would
		/// store 1.5.
		/// </summary>
		protected float _opacity = 1f;
		protected SellanexPosition? _position;
		private const string PointUnitSuffix = "pt";
		private const string PercentageUnitSuffix = "%";

		/// <summary>
		/// Probably all-in-one approach is not good here, but it keeps my code small :-D
		/// </summary>
		private static Tuple<float, PositionUnit> ParsePositionAndRotation(string positionString)
		{
			// Trimming first lets " 400pt" parse; "400pt" gives (400, Point), "40%" gives (40,
			// Percentage) and "3" gives (3, Inch).
			positionString = positionString.Trim();
			var unit = PositionUnit.Inch;
			if (positionString.EndsWith(PointUnitSuffix))
			{
				unit = PositionUnit.Point;
				positionString = positionString.Substring(0, positionString.Length - PointUnitSuffix.Length);
			}
			else if (positionString.EndsWith(PercentageUnitSuffix))
			{
				unit = PositionUnit.Percentage;
				positionString = positionString.Substring(0, positionString.Length - PercentageUnitSuffix.Length);
			}
			return new Tuple<float, PositionUnit>(float.Parse(positionString), unit);
		}

		public WatermarkOptions()
		{
		}

		[Option("foreground", Required = false, Default = false, HelpText = "If present, indicates that the watermark will be on top of other layers. Default to be not")]
		public bool Foreground { get; set; }

		[Option("opacity", Required = false, HelpText = "The opacity in percentage, default to 100. Example: --opacity 40")]
		public float Opacity
		{
			get { return _opacity * 100; }
			set
			{
				// Zero or negative input falls back to 100%.
				if (value <= 0)
				{
					Helper.WriteWarningToConsole($"Invalid opacity, 100 will be used");
					_opacity = 1;
				}
				else
					_opacity = value / 100;
			}
		}

		[Option("layout", Required = false, Default = SellanexLayoutKind.Center, HelpText = "The layout. Possible values: UpperLeft, LowerLeft, UpperRight, LowerRight, UpperMiddle, LowerMiddle, Center, LowerLeftToUpperRight, UpperLeftToLowerRight, Custom. If set to custom, you have to specify position")]
		public SellanexLayoutKind LayoutKind { get; set; }

		[Option("position", Required = false, HelpText = @"The position of the watermark. 
Format: horizontal(in inch, point(pt) or percentage(%), default to inch), vertical(in inch, point(pt) or percentage(%), default to inch), rotation(in degree). 
Example: 4,3,40 or 40%, 400pt, 20 or 25%, 45%, 60 or 3, 70pt, 75")]
		public string Position
		{
			// The getter always returns empty; the parsed value lives only in _position.
			get { return string.Empty; }
			set
			{
				try
				{
					// "4,3,40" gives X 4 inch, Y 3 inch and rotation 40. The rotation's unit is
					// dropped, and parts after the third are ignored. With fewer than three parts
					// the index error is caught and rethrown as "Invalid position".
					var pos = value.Split(',')
							.Select(ParsePositionAndRotation)
							.ToArray();
					_position = new SellanexPosition
					{
						X = pos[0].Item1,
						XUnit = pos[0].Item2,
						Y = pos[1].Item1,
						YUnit = pos[1].Item2,
						Rotation = pos[2].Item1
					};
				}
				catch
				{
					throw new Exception("Invalid position");
				}
			}
		}

		/// <summary>
		/// The mark's layout comes from --layout (with --position for Custom) and --foreground;
		/// subclasses add the mark itself as the option's Element.
		/// </summary>
		public override TActor Actor
		{
			get
			{
				var layout = SellanexLayout.CreateLayout(LayoutKind);
				// Custom needs --position; without it, _position.Value throws. Other layouts
				// ignore the position.
				if (LayoutKind == SellanexLayoutKind.Custom)
				{
					((SellanexCustomLayout)layout).Position = _position.Value;
				}
				layout.EmbeddingLayer = Foreground ? MarkEmbeddingLayer.Overlay : MarkEmbeddingLayer.Underlay;
				// Each read of Actor replaces the option on base.Actor, and marks are always set
				// to run without parallelism.
				base.Actor.Option = new MarkOption
				{
					Layout = layout,
					CanBeParallel = false,
				};
				return base.Actor;
			}
		}
	}
}
