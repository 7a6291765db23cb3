/*
 * A class-level MvvmCross page presentation attribute that adds no members beyond its base,
 * MvxPagePresentationAttribute.
 */
using System;
using MvvmCross.Forms.Presenters.Attributes;


namespace SkillReporter.Forms.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxPopUpPageAttribute : MvxPagePresentationAttribute
    {
        public MvxPopUpPageAttribute()
        {
            
        }
    }
}
