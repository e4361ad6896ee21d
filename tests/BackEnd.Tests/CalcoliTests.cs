/*
 * Unit checks for several small helpers: number base conversion, a key-by-key diff of two string
 * dictionaries, date interval validity, licence counts per client and application, and the
 * reversible key encoding used by the device proxy. Each class inherits Prova, so its constructor
 * prepares the log folder and the test database before any test runs, even where the helper never
 * touches them. Tests that use an obj member set every input they read before calling, so values
 * left by another test do not matter.
 */
using System;
using System.Collections.Generic;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class CalcoliTests : Prova
    {
        [Fact]
        public void ConvertToBase_e_ConvertFromBase_fanno_andata_e_ritorno_in_base_16_e_36()
        {
            // 2093 = 8*256 + 2*16 + 13, so the base-16 digits are 8, 2 and D, giving 82D; the next
            // line checks the way back.
            Assert.Equal("82D", calcoli.obj.ConvertToBase(2093, 16));
            Assert.Equal(2093, calcoli.obj.ConvertFromBase("82D", 16));
            // 1295 = 35*36 + 35, so both base-36 digits are the highest one, Z.
            Assert.Equal("ZZ", calcoli.obj.ConvertToBase(1295, 36));
            // A round trip through base 36 with a value of several digits checks that
            // ConvertFromBase undoes ConvertToBase.
            Assert.Equal(123456, calcoli.obj.ConvertFromBase(calcoli.obj.ConvertToBase(123456, 36), 36));
        }

        [Fact]
        public void Base_fuori_intervallo_da_vuoto_e_zero()
        {
            // Bases 1 and 37 are outside the accepted range; the test expects ConvertToBase to
            // report this with an empty string and ConvertFromBase with 0, not with an exception.
            Assert.Equal("", calcoli.obj.ConvertToBase(10, 1));
            Assert.Equal("", calcoli.obj.ConvertToBase(10, 37));
            Assert.Equal(0, calcoli.obj.ConvertFromBase("10", 37));
        }
    }

    public class ConfrontoValoriTests : Prova
    {
        [Fact]
        public void DoDiff_riporta_solo_le_chiavi_cambiate_senza_br_finale()
        {
            var cv = confrontoValori.obj;
            // Key c exists only in the old map and a keeps its value, so the expected results hold
            // just b and d: only keys present in the new map with a different value are listed.
            cv.paramOld = new Dictionary<string, string> { { "a", "1" }, { "b", "2" }, { "c", "3" }, { "d", "4" } };
            cv.paramNew = new Dictionary<string, string> { { "a", "1" }, { "b", "X" }, { "d", "Y" } };
            cv.doDiff();
            // Entries are written as key: value with <br> only between them, never after the last
            // one.
            Assert.Equal("b: 2<br>d: 4", cv.valOld);
            Assert.Equal("b: X<br>d: Y", cv.valNew);
        }

        [Fact]
        public void CalcOldVal_elenca_tutti_i_valori_vecchi()
        {
            var cv = confrontoValori.obj;
            cv.paramOld = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
            // calcOldVal lists every old entry without comparing, in the same key: value format
            // joined by <br>.
            cv.calcOldVal();
            Assert.Equal("a: 1<br>b: 2", cv.valOld);
        }
    }

    public class IntervalloDateTests : Prova
    {
        [Fact]
        public void IsValid_solo_con_date_impostate_e_fine_dopo_inizio()
        {
            var ok = new intervalloDate { inizio = new DateTime(2024, 1, 1), fine = new DateTime(2024, 1, 2) };
            var rovescio = new intervalloDate { inizio = ok.fine, fine = ok.inizio };
            var soloInizio = new intervalloDate { inizio = ok.inizio };
            // isValid needs both dates set and the end after the start; a reversed pair, a start
            // alone and an empty instance all fail.
            Assert.True(ok.isValid);
            Assert.False(rovescio.isValid);
            Assert.False(soloInizio.isValid);
            Assert.False(new intervalloDate().isValid);
        }
    }

    public class LicenseManTests : Prova
    {
        [Fact]
        public void GetLicenseNum_per_cliente_e_applicativo()
        {
            Assert.Equal(4, licenseMan.getLicenseNum("CyraVo", "X"));
            Assert.Equal(35, licenseMan.getLicenseNum("ETS", "GPW"));
            // The count depends on both client and application; a known client with an unlisted
            // application and an unknown client both fall back to 1.
            Assert.Equal(1, licenseMan.getLicenseNum("ETS", "ALTRO"));
            Assert.Equal(11, licenseMan.getLicenseNum("SPS", "GPW"));
            Assert.Equal(1, licenseMan.getLicenseNum("SCONOSCIUTO", "GPW"));
        }
    }

    public class ChiaviTests : Prova
    {
        [Fact]
        public void EncodeKey_e_DecodeKey_sono_inverse_e_deterministiche()
        {
            // The encoded form must differ from the input, be the same on every call and already
            // be URL-safe, since escaping it leaves it unchanged; the input holds +, / and = to
            // test exactly that.
            string chiave = devicesAuthProxy.encodeKey("AuthKey segreta+/=");
            Assert.NotEqual("AuthKey segreta+/=", chiave);
            Assert.Equal(chiave, devicesAuthProxy.encodeKey("AuthKey segreta+/="));
            Assert.Equal(chiave, Uri.EscapeDataString(chiave));
            Assert.Equal("AuthKey segreta+/=", devicesAuthProxy.decodeKey(chiave));
        }

        [Fact]
        public void DecodeKey_di_un_testo_non_cifrato_lo_restituisce_invariato()
        {
            // Text that was never encoded comes back unchanged from decodeKey instead of failing.
            Assert.Equal("non una chiave!", devicesAuthProxy.decodeKey("non una chiave!"));
        }
    }
}
