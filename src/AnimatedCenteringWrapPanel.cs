/*
 * Lays out child elements in a row centred on CenterPoint, and animates the panel's reported width
 * and height. Each child is placed by animating its TranslateTransform, not by its arrange
 * rectangle. PerformArrange, called from ArrangeOverride, measures the children, retargets the
 * AnimatedWidth animation, positions each child and records its rectangle in LastActualArrange.
 * During a drag, setting DraggingElementDragPosition calls UpdateDragOrdering, which runs a locked
 * layout pass, moves the element within Children and then forces a normal layout. Changing
 * CenterPoint forces a synchronous layout with animations switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace TaskbarDockUI.Controls
{
	public class AnimatedCenteringWrapPanel : Panel
	{
		readonly TimeSpan _AnimationLength = TimeSpan.FromMilliseconds(100);
		readonly TimeSpan _AnimationLengthShorter = TimeSpan.FromMilliseconds(90);
		/// <summary>
		/// Zero-length animations jump a property straight to a value while still replacing any
		/// animation already running on it.
		/// </summary>
		readonly TimeSpan _InstantLength = TimeSpan.FromMilliseconds(0);
		/// <summary>
		/// Target width last seen by PerformArrange; the AnimatedWidth property holds the animated
		/// value. 0 means no target has been recorded yet.
		/// </summary>
		public double _AnimatedWidth = 0;

		bool _DidFirstLayout = false;
		bool _AnimationsEnabled = true;

		/// <summary>
		/// When true, PerformArrange returns at once and leaves transforms and recorded rectangles
		/// unchanged.
		/// </summary>
		public bool LayoutLocked = false;
		/// <summary>
		/// When true, PerformArrange still records rectangles in LastActualArrange but starts no
		/// child animations and leaves LastActualArrangeForApplying untouched; UpdateDragOrdering
		/// sets it for its measuring pass.
		/// </summary>
		public bool LayoutApplyingLocked = false;

		/// <summary>
		/// Rectangles from the most recent PerformArrange pass, keyed by child; UpdateDragOrdering
		/// and FinishAllAnimations read them.
		/// </summary>
		Dictionary<UIElement, Rect> LastActualArrange = new Dictionary<UIElement, Rect>();
		/// <summary>
		/// Rectangles from the last pass that applied transforms; a child whose new rectangle
		/// equals its entry here gets no new animation.
		/// </summary>
		Dictionary<UIElement, Rect> LastActualArrangeForApplying = new Dictionary<UIElement, Rect>();

		public FolderFlyout ParentFlyout;

		public AnimatedCenteringWrapPanel( FolderFlyout ParentFlyout )
		{
			SnapsToDevicePixels = true;
			Focusable = false;
			this.ParentFlyout = ParentFlyout;
		}

		#region AnimatedWidth
		/// <summary>
		/// The metadata flags invalidate measure, arrange and render of the panel and its parent on
		/// every change, including each animated step.
		/// </summary>
		public static readonly DependencyProperty AnimatedWidthProperty = DependencyProperty.Register(
			"AnimatedWidth",
			typeof( Double ),
			typeof( AnimatedCenteringWrapPanel ),
			new FrameworkPropertyMetadata( ( double ) 0,
					FrameworkPropertyMetadataOptions.AffectsMeasure
					| FrameworkPropertyMetadataOptions.AffectsArrange
					| FrameworkPropertyMetadataOptions.AffectsParentArrange
					| FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback( AnimatedWidthPropertyChangedCallback )
			)
		);
		public double AnimatedWidth
		{
			get
			{
				return ( double ) GetValue( AnimatedWidthProperty );
			}
			set
			{
				SetValue( AnimatedWidthProperty, value );
			}
		}
		/// <summary>
		/// Logs the rounded width, redraws the panel and raises AnimatedWidthChanged on every value
		/// change.
		/// </summary>
		public static void AnimatedWidthPropertyChangedCallback( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			TaskbarDock.TraceLog.WriteLine( "Animated width now: " + Math.Round( ( ( AnimatedCenteringWrapPanel ) d ).AnimatedWidth ) );
			( ( AnimatedCenteringWrapPanel ) d ).InvalidateVisual();
			if( ( ( AnimatedCenteringWrapPanel ) d ).AnimatedWidthChanged != null ) ( ( AnimatedCenteringWrapPanel ) d ).AnimatedWidthChanged( d, new EventArgs() );
		}
		public event EventHandler AnimatedWidthChanged;
		#endregion
		#region AnimatedHeight
		public static readonly DependencyProperty AnimatedHeightProperty = DependencyProperty.Register(
			"AnimatedHeight",
			typeof( Double ),
			typeof( AnimatedCenteringWrapPanel ),
			new FrameworkPropertyMetadata( ( double ) 0,
					FrameworkPropertyMetadataOptions.AffectsMeasure
					| FrameworkPropertyMetadataOptions.AffectsArrange
					| FrameworkPropertyMetadataOptions.AffectsParentArrange
					| FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback( AnimatedHeightPropertyChangedCallback )
			)
		);
		public double AnimatedHeight
		{
			get
			{
				return ( double ) GetValue( AnimatedHeightProperty );
			}
			set
			{
				SetValue( AnimatedHeightProperty, value );
			}
		}
		/// <summary>
		/// Only raises AnimatedHeightChanged; unlike the width callback, it neither logs nor
		/// invalidates the visual.
		/// </summary>
		public static void AnimatedHeightPropertyChangedCallback( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			if( ( ( AnimatedCenteringWrapPanel ) d ).AnimatedHeightChanged != null ) ( ( AnimatedCenteringWrapPanel ) d ).AnimatedHeightChanged( d, new EventArgs() );
		}
		public event EventHandler AnimatedHeightChanged;
		#endregion

		#region CenterPoint
		/// <summary>
		/// The default NaN disables centring, so the row starts at x = 0.
		/// </summary>
		public static readonly DependencyProperty CenterPointProperty = DependencyProperty.Register(
			"CenterPoint",
			typeof( Double ),
			typeof( AnimatedCenteringWrapPanel ),
			new FrameworkPropertyMetadata( double.NaN,
					FrameworkPropertyMetadataOptions.AffectsMeasure
					| FrameworkPropertyMetadataOptions.AffectsArrange
					| FrameworkPropertyMetadataOptions.AffectsParentArrange
					| FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback( CenterPointPropertyChangedCallback )
			)
		);
		public double CenterPoint
		{
			get
			{
				return ( double ) GetValue( CenterPointProperty );
			}
			set
			{
				SetValue( CenterPointProperty, value );
			}
		}
		/// <summary>
		/// Switches animations off, forces a synchronous arrange so every child jumps to the
		/// re-centred position, then restores the previous setting.
		/// </summary>
		public static void CenterPointPropertyChangedCallback( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			bool previousAnimationsEnabled = ( ( AnimatedCenteringWrapPanel ) d )._AnimationsEnabled;
			( ( AnimatedCenteringWrapPanel ) d )._AnimationsEnabled = false;
			( ( AnimatedCenteringWrapPanel ) d ).InvalidateArrange();
			( ( AnimatedCenteringWrapPanel ) d ).UpdateLayout();
			( ( AnimatedCenteringWrapPanel ) d )._AnimationsEnabled = previousAnimationsEnabled;
		}
		#endregion

		public bool AnimationsEnabled
		{
			get
			{
				return _AnimationsEnabled;
			}
			set
			{
				if( _AnimationsEnabled == value ) return;
				_AnimationsEnabled = value;
			}
		}

		static Action EmptyDelegate = delegate() { };

		/// <summary>
		/// Both dimensions are forced to infinity, so the wrap test never fires. The result is the
		/// summed child width by the tallest child height: widths 40 and 60 with heights 30 and 50
		/// give 100 by 50.
		/// </summary>
		protected override Size MeasureOverride( Size availableSize )
		{
			availableSize.Width = Double.PositiveInfinity;
			availableSize.Height = Double.PositiveInfinity;

			Size infiniteSize = new Size( Double.PositiveInfinity, Double.PositiveInfinity );

			double cx = 0;
			double maxHeight = 0;
			double maxDesiredItemHeight = 0;
			double maxDesiredRowWidth = 0;

			foreach( UIElement element in Children )
			{
				element.Measure( infiniteSize );

				if( cx + element.DesiredSize.Width > availableSize.Width )
				{
					maxHeight += maxDesiredItemHeight;
					cx = 0;
					maxDesiredItemHeight = 0;
				}
				if( element.DesiredSize.Height > maxDesiredItemHeight ) maxDesiredItemHeight = element.DesiredSize.Height;
				
				cx += element.DesiredSize.Width;
				maxDesiredRowWidth = Math.Max( maxDesiredRowWidth, cx );
			}

			maxHeight += maxDesiredItemHeight;

			if( Double.IsPositiveInfinity( availableSize.Width ) ) availableSize.Width = maxDesiredRowWidth;
			if( Double.IsPositiveInfinity( availableSize.Height ) ) availableSize.Height = maxHeight;
			
			return availableSize;
		}
		
		protected override Size ArrangeOverride( Size arrangeSize )
		{
			// Children are positioned through their transforms inside PerformArrange; the base
			// call then returns arrangeSize unchanged.
			PerformArrange( arrangeSize );

			return base.ArrangeOverride( arrangeSize );
		}

		protected Size PerformArrange()
		{
			return PerformArrange( new Size( ActualWidth, ActualHeight ) );
		}

		/// <summary>
		/// Returns the size it was given, not the computed extent; the actual placement happens as
		/// side effects on the child transforms.
		/// </summary>
		protected Size PerformArrange( Size arrangeSize )
		{
			if( LayoutLocked ) return arrangeSize;
			TranslateTransform xlate = null;
			Size MaximumArrangeSize = arrangeSize;

			// An empty panel returns before touching AnimatedWidth or AnimatedHeight, so both keep
			// their previous values.
			if( Children == null || Children.Count == 0 ) return arrangeSize;

			Size idealChildSize;
			idealChildSize = new Size();

			Size infiniteChildSpace = new Size( Double.PositiveInfinity, Double.PositiveInfinity );
			// idealChildSize becomes the summed desired width and the tallest desired height of
			// all children.
			foreach( object objChild in Children )
			{
				UIElement UiElement = ( UIElement ) objChild;
				UiElement.Measure( infiniteChildSpace );

				idealChildSize.Width = idealChildSize.Width + UiElement.DesiredSize.Width;
				idealChildSize.Height = Math.Max( idealChildSize.Height, UiElement.DesiredSize.Height );
			}

			var LastAnimatedArrange = new Dictionary<UIElement, Rect>();

			if( _AnimatedWidth == 0 )
			{
				AnimatedWidth = idealChildSize.Width;
				_AnimatedWidth = idealChildSize.Width;
			}
			else if( _AnimatedWidth != idealChildSize.Width )
			{
				_AnimatedWidth = idealChildSize.Width;
				// The width jumps instantly when animations are off, during a locked pass, while
				// the left mouse button is down, or during any drag that FolderFlyout reports.
				// Otherwise it animates over 100 ms to the rounded width.
				if( !AnimationsEnabled || LayoutApplyingLocked || Mouse.LeftButton == MouseButtonState.Pressed || FolderFlyout.AnyUIInDragDrop || FolderFlyout.AnyTaskbarInDragDrop )
				{
					AnimatedWidth = idealChildSize.Width;
					BeginAnimation( AnimatedWidthProperty, new DoubleAnimation( ( int ) Math.Round( idealChildSize.Width ), _InstantLength ), HandoffBehavior.SnapshotAndReplace );
				}
				else BeginAnimation( AnimatedWidthProperty, new DoubleAnimation( ( int ) Math.Round( idealChildSize.Width ), _AnimationLength ), HandoffBehavior.Compose );
			}

			// With infinite width the wrap branch below never runs, so every child stays on one
			// row at ypos 0.
			arrangeSize.Width = Double.PositiveInfinity;
			arrangeSize.Height = Double.PositiveInfinity;

			double w = AnimatedWidth;
			if( w == 0 ) w = idealChildSize.Width;
			double currentRowHeight = 0;
			double xpos = 0;
			// Left edge of the centred row: with CenterPoint 200 and w 150.4, xpos = 200 - 150 / 2
			// = 125.
			if( !Double.IsNaN( CenterPoint ) ) xpos = CenterPoint - Math.Round( w ) / 2;
			double localXPos = xpos;
			double ypos = 0;

			foreach( object Child in Children )
			{
				UIElement UiElement = ( UIElement ) Child;
				xlate = UiElement.RenderTransform as TranslateTransform;

				// A child without a TranslateTransform gets one in place of its RenderTransform,
				// because positions are applied only through it.
				if( xlate == null )
				{
					xlate = new TranslateTransform();

					UiElement.RenderTransformOrigin = new Point( 0.0, 0.0 );
					UiElement.RenderTransform = xlate;
				}

				if( localXPos + UiElement.DesiredSize.Width > arrangeSize.Width )
				{
					ypos += currentRowHeight;

					localXPos = 0;
					currentRowHeight = 0;
				}

				if( UiElement.DesiredSize.Height > currentRowHeight ) currentRowHeight = UiElement.DesiredSize.Height;

				// Every child is arranged at the origin, so its on-screen position comes entirely
				// from the translate transform.
				UiElement.Arrange( new Rect( 0, 0, UiElement.DesiredSize.Width, UiElement.DesiredSize.Height ) );

				bool animationsEnabledForThis = _AnimationsEnabled;
				// The very first layout places items instantly; _DidFirstLayout is set once that
				// pass has placed every child, so every later pass may animate.
				if( !_DidFirstLayout ) animationsEnabledForThis = false;

				// A fully transparent child is treated as newly shown: it fades in over 90 ms and
				// is placed instantly instead of sliding in.
				if( UiElement.Opacity == 0 )
				{
					UiElement.Opacity = 0.01;
					UiElement.BeginAnimation( OpacityProperty, new DoubleAnimation( 1, _AnimationLengthShorter ), HandoffBehavior.Compose );
					animationsEnabledForThis = false;
				}

				double xposCurrent = localXPos;
				double yposCurrent = ypos;

				// The dragged child follows the pointer minus the grab offset and is clamped to
				// the row, without animation. With xpos 125, ideal width 300 and a child 50 wide,
				// x stays between 125 and 375.
				if( UiElement == DraggingElement && _DraggingElementDragPosition != null )
				{
					xposCurrent = TaskbarDock.Utils.CounteractDPI( _DraggingElementDragPosition.Value.X - DraggingElementOffset.X );
					if( xposCurrent < xpos ) xposCurrent = xpos;
					if( xposCurrent > xpos + idealChildSize.Width - UiElement.DesiredSize.Width ) xposCurrent = xpos + idealChildSize.Width - UiElement.DesiredSize.Width;
					animationsEnabledForThis = false;
				}

				LastAnimatedArrange[ UiElement ] = new Rect(
					xposCurrent,
					yposCurrent,
					UiElement.DesiredSize.Width,
					UiElement.DesiredSize.Height
				);

				bool applyLayout = true;
				// Skips a child whose rectangle matches the last applied one, so a running
				// animation is not restarted toward the same target.
				if( LastActualArrangeForApplying.ContainsKey( UiElement ) && LastActualArrangeForApplying[ UiElement ].Equals( LastAnimatedArrange[ UiElement ] ) ) applyLayout = false;

				if( applyLayout && !LayoutApplyingLocked )
				{
					if( animationsEnabledForThis )
					{
						// During a drag, SnapshotAndReplace restarts each slide from the current
						// value, so items retarget at once as the order changes.
						if( DraggingElement != null )
						{
							xlate.BeginAnimation( TranslateTransform.XProperty, new DoubleAnimation( ( int ) Math.Round( xposCurrent ), _AnimationLength ), HandoffBehavior.SnapshotAndReplace );
							xlate.BeginAnimation( TranslateTransform.YProperty, new DoubleAnimation( ( int ) Math.Round( yposCurrent ), _AnimationLength ), HandoffBehavior.SnapshotAndReplace );
						}
						else
						{
							xlate.BeginAnimation( TranslateTransform.XProperty, new DoubleAnimation( ( int ) Math.Round( xposCurrent ), _AnimationLength ), HandoffBehavior.Compose );
							xlate.BeginAnimation( TranslateTransform.YProperty, new DoubleAnimation( ( int ) Math.Round( yposCurrent ), _AnimationLength ), HandoffBehavior.Compose );
						}
					}
					else
					{
						xlate.BeginAnimation( TranslateTransform.XProperty, new DoubleAnimation( ( int ) Math.Round( xposCurrent ), _InstantLength ), HandoffBehavior.SnapshotAndReplace );
						xlate.BeginAnimation( TranslateTransform.YProperty, new DoubleAnimation( ( int ) Math.Round( yposCurrent ), _InstantLength ), HandoffBehavior.SnapshotAndReplace );
					}
				}

				localXPos += UiElement.DesiredSize.Width;
			}
			_DidFirstLayout = true;

			// LastActualArrange always reflects this pass; LastActualArrangeForApplying changes
			// only when transforms were applied.
			LastActualArrange = LastAnimatedArrange;
			if( !LayoutApplyingLocked ) LastActualArrangeForApplying = LastAnimatedArrange;

			// With the single row this equals the tallest child height.
			double desiredHeight = ypos + currentRowHeight;
			if( AnimatedHeight == 0 ) AnimatedHeight = desiredHeight;
			else if( AnimatedHeight != desiredHeight ) AnimatedHeight = desiredHeight;
			
			return MaximumArrangeSize;
		}

		/// <summary>
		/// Snaps each child's transform to its rectangle in LastActualArrange using zero-length
		/// animations; a child lacking a transform or a recorded rectangle is skipped.
		/// </summary>
		private void FinishAllAnimations() // Kill all animations
		{
			foreach( UIElement UiElement in Children )
			{
				TranslateTransform tt = UiElement.RenderTransform as TranslateTransform;
				if( tt == null ) continue;

				if( !LastActualArrange.ContainsKey( UiElement ) ) continue;

				Rect arrangeData = LastActualArrange[ UiElement ];
				
				tt.BeginAnimation( TranslateTransform.XProperty, new DoubleAnimation( ( int ) Math.Round( arrangeData.X ), _InstantLength ), HandoffBehavior.SnapshotAndReplace );
				tt.BeginAnimation( TranslateTransform.YProperty, new DoubleAnimation( ( int ) Math.Round( arrangeData.Y ), _InstantLength ), HandoffBehavior.SnapshotAndReplace );
			}
		}

		/// <summary>
		/// Creates an IconViewItem bound to ParentFlyout without adding it to Children.
		/// </summary>
		public UIElement CreateIcon( string ParentTitle, string IconPath )
		{
			IconViewItem item = new IconViewItem( ParentFlyout, ParentTitle, IconPath );

			return item;
		}

		UIElement _DraggingElement = null;
		/// <summary>
		/// Setting a different element clears the stored drag position, so the element sits at its
		/// slot until a position arrives, and then lays out synchronously.
		/// </summary>
		public UIElement DraggingElement
		{
			get
			{
				return _DraggingElement;
			}
			set
			{
				if( _DraggingElement == value ) return;
				_DraggingElement = value;
				_DraggingElementDragPosition = null;
				InvalidateArrange();
				UpdateLayout();
			}
		}

		Point _DraggingElementOffset;
		public Point DraggingElementOffset
		{
			get
			{
				return _DraggingElementOffset;
			}
			set
			{
				if( _DraggingElementOffset == value ) return;
				_DraggingElementOffset = value;
			}
		}

		Point? _DraggingElementDragPosition = null;
		/// <summary>
		/// Reads as (0,0) when no position is stored. The setter ignores values while nothing is
		/// dragged or when the value is unchanged; otherwise it reorders Children and lays out
		/// synchronously.
		/// </summary>
		public Point DraggingElementDragPosition
		{
			get
			{
				if( _DraggingElementDragPosition == null ) return new Point();
				else return _DraggingElementDragPosition.Value;
			}
			set
			{
				TaskbarDock.TraceLog.WriteLine( "DragElement:1" );
				if( DraggingElement == null ) return;
				TaskbarDock.TraceLog.WriteLine( "DragElement:2" );
				if( _DraggingElementDragPosition != null && _DraggingElementDragPosition.Value == value ) return;
				TaskbarDock.TraceLog.WriteLine( "DragElement:3" );
				_DraggingElementDragPosition = value;

				UpdateDragOrdering();

				InvalidateArrange();
				UpdateLayout();
			}
		}

		/// <summary>
		/// Raised after UpdateDragOrdering has moved the dragged element to a new index in
		/// Children.
		/// </summary>
		public event EventHandler DragUpdatedOrdering;

		void UpdateDragOrdering()
		{
			UpdateDragOrdering( false );
		}

		/// <summary>
		/// IsSecondApply limits the follow-up recomputation to one extra call.
		/// </summary>
		void UpdateDragOrdering( Boolean IsSecondApply )
		{
			TaskbarDock.TraceLog.WriteLine( "DragElementOrder:1" );
			if( DraggingElement == null ) return;
			if( !Children.Contains( DraggingElement ) ) return;
			TaskbarDock.TraceLog.WriteLine( "DragElementOrder:2" );

			int DraggingElementCurrentPosition = 0;

			Rect DraggingElementRect = new Rect();

			Boolean doReLayout = false;

			// For an element already laid out, a locked layout pass refreshes LastActualArrange,
			// including the dragged element's pointer-following rectangle, without starting
			// animations.
			if( LastActualArrange.ContainsKey( DraggingElement ) )
			{
				LayoutApplyingLocked = true;
				InvalidateArrange();
				UpdateLayout();
				LayoutApplyingLocked = false;

				if( !LastActualArrange.ContainsKey( DraggingElement ) ) return;

				DraggingElementCurrentPosition = Children.IndexOf( DraggingElement );
				DraggingElementRect = LastActualArrange[ DraggingElement ];
			}
			else if( _DraggingElementDragPosition != null && !IsSecondApply )
			{
				// An element not yet laid out gets index -1, which never equals a computed index,
				// so it is always inserted; its rectangle comes from the drag position minus the
				// grab offset.
				DraggingElementCurrentPosition = -1;
				DraggingElementRect = new Rect( _DraggingElementDragPosition.Value.X - DraggingElementOffset.X, 0, DraggingElement.DesiredSize.Width, DraggingElement.DesiredSize.Height );
				DraggingElementRect.X = TaskbarDock.Utils.CounteractDPI( DraggingElementRect.X );
				DraggingElementRect.Y = TaskbarDock.Utils.CounteractDPI( DraggingElementRect.Y );
				doReLayout = true;
			}

			TaskbarDock.TraceLog.WriteLine( "DragElementOrder:3" );

			if( DraggingElementRect.IsEmpty ) return;

			int DesiredPosition = 0;

			// Each other child whose centre lies left of the dragged rectangle pushes the target
			// past it; one lying to the right is skipped. The first child whose centre falls
			// inside takes its index and ends the loop. For example, A centred at 25, the dragged
			// element at index 1, B centred at 125 and a dragged rectangle from 110 to 160 give
			// DesiredPosition 2.
			int i = -1;
			foreach( UIElement UiElement in Children )
			{
				i++;
				if( UiElement == DraggingElement ) continue;
				if( !LastActualArrange.ContainsKey( UiElement ) ) continue;
				Rect cRect = LastActualArrange[ UiElement ];
				double center = ( cRect.Left + cRect.Right ) / 2;
				if( center < DraggingElementRect.Left && center < DraggingElementRect.Right )
				{
					DesiredPosition = i + 1;
					continue;
				}
				else if( center > DraggingElementRect.Left && center > DraggingElementRect.Right ) continue;
				else
				{
					DesiredPosition = i;
					break;
				}
			}

			// When the index is unchanged, Children is left alone and no event is raised.
			if( DraggingElementCurrentPosition == DesiredPosition ) return;
			Children.Remove( DraggingElement );
			Children.Insert( DesiredPosition, DraggingElement );
			// After inserting an element that had not been laid out, the ordering is recomputed
			// once more.
			if( doReLayout && !IsSecondApply ) UpdateDragOrdering( true );

			if( DragUpdatedOrdering != null ) DragUpdatedOrdering( this, new EventArgs() );
		}
	}
}
