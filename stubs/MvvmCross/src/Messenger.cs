// Stand-in for the MvvmCross Messenger plugin: messages delivered on the publishing thread to the subscribers of their exact type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Plugin.Messenger
{
    public enum MvxReference
    {
        Weak,
        Strong,
    }

    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action unsubscribe;

        internal MvxSubscriptionToken(Action unsubscribe)
        {
            this.unsubscribe = unsubscribe;
        }

        /// <summary>Ends the subscription; safe after Unsubscribe.</summary>
        public void Dispose() => unsubscribe();
    }

    /// <summary>
    /// Offers only Subscribe, Unsubscribe and Publish. MvvmCross's IMvxMessenger also has
    /// main-thread and thread-pool subscriptions and an optional tag.
    /// </summary>
    public interface IMvxMessenger
    {
        /// <summary>
        /// A weak subscription lives as long as the action's target (the subscribing object) does;
        /// a strong one until it is unsubscribed.
        /// </summary>
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak)
            where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        /// <summary>Per message type: each token's delivery, which answers false once its target is gone.</summary>
        private readonly Dictionary<Type, Dictionary<MvxSubscriptionToken, Func<object, bool>>> subscriptions =
            new Dictionary<Type, Dictionary<MvxSubscriptionToken, Func<object, bool>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak)
            where TMessage : MvxMessage
        {
            var delivery = Delivery(deliveryAction, reference);
            MvxSubscriptionToken token = null;
            token = new MvxSubscriptionToken(() => Unsubscribe<TMessage>(token));
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(TMessage), out var ofType))
                    subscriptions[typeof(TMessage)] = ofType = new Dictionary<MvxSubscriptionToken, Func<object, bool>>();
                ofType[token] = delivery;
            }
            return token;
        }

        /// <summary>A weak delivery holds the action's target only weakly (the token must not keep it alive).</summary>
        private static Func<object, bool> Delivery<TMessage>(Action<TMessage> deliveryAction, MvxReference reference)
        {
            if (reference == MvxReference.Strong || deliveryAction.Target == null)
                return message => { deliveryAction((TMessage)message); return true; };

            return WeakDelivery<TMessage>(new WeakReference(deliveryAction.Target), deliveryAction.Method);
        }

        private static Func<object, bool> WeakDelivery<TMessage>(WeakReference target, MethodInfo method) =>
            message =>
            {
                var alive = target.Target;
                if (alive == null)
                    return false;
                ((Action<TMessage>)method.CreateDelegate(typeof(Action<TMessage>), alive))((TMessage)message);
                return true;
            };

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            lock (subscriptions)
                if (subscriptions.TryGetValue(typeof(TMessage), out var ofType))
                    ofType.Remove(subscriptionToken);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            KeyValuePair<MvxSubscriptionToken, Func<object, bool>>[] deliveries;
            Dictionary<MvxSubscriptionToken, Func<object, bool>> ofType;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(message.GetType(), out ofType))
                    return;
                deliveries = ofType.ToArray();
            }

            foreach (var delivery in deliveries)
                if (!delivery.Value(message))
                    lock (subscriptions)
                        ofType.Remove(delivery.Key);
        }
    }
}
