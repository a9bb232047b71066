// Replaces the Expression Blend physics sample for 012's pyramid game: a BodyBehavior makes its
// element a body of the world of its window (PhysicsContext.FindContext); the simulator lets the
// bodies that are not static fall on a Canvas until they rest on another body.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Threading;

namespace Expression.Samples.Physics
{
    public class PhysicsContext
    {
        private static readonly ConditionalWeakTable<DependencyObject, PhysicsContext> mContexts = new ConditionalWeakTable<DependencyObject, PhysicsContext>();

        private PhysicsContext(DependencyObject root)
        {
            Simulator = new PhysicsSimulator(root);
        }

        public PhysicsSimulator Simulator { get; private set; }

        /// <summary>The world of the topmost element above the given one.</summary>
        public static PhysicsContext FindContext(DependencyObject element)
        {
            DependencyObject root = element;
            while (true)
            {
                DependencyObject parent = (root is Visual ? VisualTreeHelper.GetParent(root) : null) ?? LogicalTreeHelper.GetParent(root);
                if (parent == null)
                    break;
                root = parent;
            }
            return mContexts.GetValue(root, r => new PhysicsContext(r));
        }
    }

    public class PhysicsEntity
    {
        internal PhysicsEntity(FrameworkElement element, bool isStatic)
        {
            Element = element;
            IsStatic = isStatic;
        }

        public FrameworkElement Element { get; private set; }
        public bool IsStatic { get; private set; }
        internal double Velocity { get; set; }
    }

    public class PhysicsSimulator
    {
        private const double Gravity = 2000.0; // px/s²
        private const double Step = 0.02;       // s

        private readonly Visual mRoot;
        private readonly DispatcherTimer mTimer;

        internal PhysicsSimulator(DependencyObject root)
        {
            mRoot = root as Visual;
            Entities = new List<PhysicsEntity>();
            mTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Step) };
            mTimer.Tick += (s, e) => Update();
        }

        public List<PhysicsEntity> Entities { get; private set; }

        public bool IsRunning => mTimer.IsEnabled;

        public void Start() => mTimer.Start();

        public void Stop() => mTimer.Stop();

        public PhysicsEntity AddEntity(FrameworkElement element, bool isStatic)
        {
            PhysicsEntity entity = new PhysicsEntity(element, isStatic);
            Entities.Add(entity);
            if (!IsRunning)
                Start();
            return entity;
        }

        public void RemoveEntity(PhysicsEntity entity) => Entities.Remove(entity);

        /// <summary>One step: each loose body on a Canvas falls until its bottom meets a body below it.</summary>
        public void Update()
        {
            foreach (PhysicsEntity entity in Entities.ToArray())
            {
                Canvas canvas = VisualTreeHelper.GetParent(entity.Element) as Canvas;
                Rect? bounds = Bounds(entity.Element);
                if (entity.IsStatic || canvas == null || bounds == null)
                    continue;

                entity.Velocity += Gravity * Step;
                double fall = entity.Velocity * Step;
                foreach (PhysicsEntity other in Entities)
                {
                    Rect? o = other == entity ? null : Bounds(other.Element);
                    if (o == null || o.Value.Right <= bounds.Value.Left || o.Value.Left >= bounds.Value.Right || o.Value.Top < bounds.Value.Bottom - 0.5)
                        continue;
                    if (o.Value.Top - bounds.Value.Bottom < fall)
                    {
                        fall = Math.Max(0, o.Value.Top - bounds.Value.Bottom);
                        entity.Velocity = 0;
                    }
                }

                double top = Canvas.GetTop(entity.Element);
                if (double.IsNaN(top))
                    top = entity.Element.TranslatePoint(new Point(), canvas).Y;
                Canvas.SetTop(entity.Element, top + fall);
            }
        }

        private Rect? Bounds(FrameworkElement element)
        {
            if (mRoot == null || !element.IsLoaded || !mRoot.IsAncestorOf(element))
                return null;
            return element.TransformToAncestor(mRoot).TransformBounds(new Rect(element.RenderSize));
        }
    }
}

namespace Expression.Samples.Physics.Behaviors
{
    /// <summary>Makes its element a body of the world of its window once the element is loaded.</summary>
    public class BodyBehavior : Behavior<FrameworkElement>
    {
        private PhysicsEntity mEntity;
        private PhysicsContext mContext;

        public bool IsStatic { get; set; }

        protected override void OnAttached()
        {
            if (AssociatedObject.IsLoaded)
                Register();
            else
                AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            if (mEntity != null)
                mContext.Simulator.RemoveEntity(mEntity);
            mEntity = null;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            Register();
        }

        private void Register()
        {
            mContext = PhysicsContext.FindContext(AssociatedObject);
            mEntity = mContext.Simulator.AddEntity(AssociatedObject, IsStatic);
        }
    }
}
