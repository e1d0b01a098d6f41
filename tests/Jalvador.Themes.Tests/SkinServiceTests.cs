using System.Collections.Generic;
using Jalvador.Themes;
using Xunit;

namespace Jalvador.Themes.Tests
{
    public class SkinServiceTests
    {
        [Fact]
        public void SwitchToDarkRaisesOneSkinChangeAndOnlyTheChangedProperty()
        {
            var service = new SkinService();
            service.RaiseSkinChanged(SkinService.LightID, 96);

            var skinChanges = new List<SkinService.SkinChangedEventArgs>();
            var properties = new List<string>();
            service.SkinChanged += (s, e) => skinChanges.Add(e);
            service.PropertyChanged += (s, e) => properties.Add(e.PropertyName);

            service.RaiseSkinChanged(SkinService.DarkID, 96);

            var change = Assert.Single(skinChanges);
            Assert.Equal("Dark", change.Skin);
            Assert.Equal(96, change.Dpi);
            Assert.Equal("Dark", service.SkinId);
            Assert.False(service.IsDefaultSkin);
            Assert.Equal(new[] { nameof(SkinService.SkinId) }, properties);
        }

        [Fact]
        public void SameSkinAndDpiAgainRaisesNothing()
        {
            var service = new SkinService();
            service.RaiseSkinChanged(SkinService.LightID, 144);
            int raised = 0;
            service.SkinChanged += (s, e) => raised++;
            service.PropertyChanged += (s, e) => raised++;

            service.RaiseSkinChanged(SkinService.LightID, 144);

            Assert.Equal(0, raised);
            Assert.True(service.IsDefaultSkin);
        }
    }
}
