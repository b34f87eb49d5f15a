/*
 * Runs the delivery jobs as scripted phone sessions against a ServerFixture. The screens are
 * checked with Saw and After, and the stored deliveries, events and payments are read back through
 * GetState. Take posts straight to the server's accept endpoint to play another phone, either
 * before the script starts or, in J7, from a parallel task while the script runs. Searching is the
 * shared prefix of tests that start with offer 101 on screen.
 */
using System.Text.Json.Nodes;
using DaldeVel.Tests.Support;
using static DaldeVel.Tests.Support.PhoneRun;
using Xunit;

namespace DaldeVel.Tests.Jobs;

/// <summary>
/// The delivery jobs (J6-J11, J22, J24), each run from its start on the phone against the backend
/// stand-in with the harmless mistakes the job names, asserting on the screens the courier saw and
/// on what the backend then holds.
/// </summary>
public class DeliveryJobsTests
{
    const string Masp = "gps -23.5614 -46.6559\n"; // offers 101 (its first stop here), 102 and 103 in reach
    const string Far = "gps -23.40 -46.40\n"; // no offer in reach

    // Carlos logged in at MASP with delivery mode turned on (location allowed): offer 101 shows.
    static readonly string Searching = LogIn() + Masp + "toggle Ativar\nyes\n";

    /// <summary>Each text was on the screen after the nth run of its command.</summary>
    static void Saw(string output, params (string Command, int Nth, string Text)[] seen)
    {
        // After counts command runs over the whole output, so nth includes runs by earlier
        // accounts or phases in the same script.
        foreach (var (command, nth, text) in seen) Assert.Contains(text, After(output, command, nth));
    }

    /// <summary>
    /// Single fails the test if the id is missing or stored twice.
    /// </summary>
    static JsonNode Delivery(ServerFixture s, int id) => s.GetState("deliveries").AsArray().Single(d => (int)d["Id"] == id);

    /// <summary>
    /// Keeps the events in stored order; J8 compares them as an ordered sequence.
    /// </summary>
    static List<JsonNode> Events(ServerFixture s, string tipo, int delivery) =>
        s.GetState("events").AsArray().Where(e => (string)e["Tipo"] == tipo && (int)e["Id_entrega"] == delivery).ToList();

    /// <summary>A courier takes the offer through the server (another phone's slide).</summary>
    static void Take(ServerFixture s, int user, int vehicle, int delivery)
    {
        using var http = new HttpClient();
        // One multipart field per value the endpoint reads; position is a fixed JSON point near
        // MASP.
        var form = new MultipartFormDataContent
        {
            { new StringContent($"{user}"), "user" }, { new StringContent($"{vehicle}"), "vehicle" },
            { new StringContent($"{delivery}"), "delivery" }, { new StringContent("{\"Latitude\":-23.56,\"Longitude\":-46.65}"), "position" },
        };
        // Blocks on the POST and treats a reply naming the delivery's Id as a successful accept.
        Assert.Contains($"\"Id\":{delivery}", http.PostAsync(s.BaseUrl + "mobile/v2/setnewdeliveryman.php", form).Result.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void J6_delivery_mode_checks_account_vehicle_permission_and_gps_then_searches_and_turns_off()
    {
        using var s = new ServerFixture();
        var logout = "menu\ntap Encerrar\nyes\n";
        // Ana's account is still pending and Eva has no vehicle. Carlos, far away with the GPS
        // off, refuses the location permission, then allows it and gets sent to the settings.
        // After gps on he searches for 6 s, checks the connection with ok.png, and turns the mode
        // off.
        var output = Script(s, LogIn("ana@daldevel.test") + "toggle Ativar\nyes\n" + logout
            + LogIn("eva@daldevel.test") + "yes\nno\ntoggle Ativar\nno\n" + logout
            + LogIn() + Far + "gps off\ntoggle Ativar\nno\nno\ntoggle Ativar\nyes\nyes\n"
            + "gps on\ntoggle Ativar\nwait 6\ntap ok.png\nyes\ntoggle Ativar\n");

        const string off = "[off] Ativar modo entregador";
        // The "no" and "yes" counts run across all three logins; for example, the third "no" is
        // carlos's first refusal.
        Saw(output, ("toggle Ativar", 1, "ALERT I9 Delivery: Sua conta está aguardando para ser liberada"), ("yes", 1, off),
            ("toggle Ativar", 2, "ALERT Vamos por partes...: Você precisa cadastrar um veiculo"), ("no", 2, off),
            // Location refused: the app explains, then leaves the switch off.
            ("no", 3, "ALERT Aaah, que pena"), ("no", 4, off),
            // Allowed, but the GPS is off: the location settings open.
            ("yes", 5, "[permission] LocationAlways allowed"), ("yes", 5, "ALERT Ooops: Você precisa ativar seu GPS"),
            ("yes", 6, "[settings] android.settings.LOCATION_SOURCE_SETTINGS"),
            ("toggle Ativar", 5, "[service] ServLocation started"), ("toggle Ativar", 5, "== Buscando ==\n[toolbar] ok.png |"),
            ("tap ok.png", 1, "ALERT Situação da conexão: Fucionando corretamente"),
            ("toggle Ativar", 6, "[service] ServLocation stopped"), ("toggle Ativar", 6, "== Inativo - Honda CG 160 ==\n[toolbar] empty.png |"));
        // Searching asked the server every App.Delay (5 s) from the position, and only for carlos.
        var searches = s.GetState("log").AsArray().Select(l => (string)l).Where(l => l.Contains("getnewdelivery.php")).ToList();
        // A 6 s wait at a 5 s delay gives two or three searches depending on timing. Each one
        // carries carlos's ids and the Far position.
        Assert.InRange(searches.Count, 2, 3);
        Assert.All(searches, l => Assert.Contains("user=1 vehicle=1 lat=-23.4 lng=-46.4", l));
    }

    [Fact]
    public async Task J7_offer_shows_with_sound_and_map_another_courier_first_is_told_cancel_twice_refuses_slide_accepts()
    {
        using var s = new ServerFixture();
        // Diego takes offer 101 while it is on carlos's screen.
        var diego = Task.Run(() =>
        {
            for (var t = DateTime.Now; DateTime.Now - t < TimeSpan.FromSeconds(60); Thread.Sleep(100))
                if (s.GetState("log").ToString().Contains("getnewdelivery"))
                {
                    Take(s, 4, 3, 101);
                    return;
                }
        });
        // The slide on 101 fails, and yes dismisses that alert and shows 103. Two Cancelar taps
        // refuse 103, the slide takes 102, and no declines the navigator.
        var output = Script(s, Searching + "wait 1\nslide\nyes\ntap Cancelar\ntap Cancelar\nslide\nno\n");
        // Awaited before reading state, so Diego's accept has surely finished.
        await diego;

        // The first yes is the location permission, so this is the screen showing offer 101.
        var offer = After(output, "yes");
        foreach (var seen in new[] { "[sound] bmoto", "[vibrate]", "[marker] store.png ID:101 0: Avenida Paulista 1578",
            "[marker] casa.png ID:101 1: Rua Haddock Lobo 595", "[route] ", "Avenida Paulista 1578, Bela Vista, São Paulo\n",
            "Tempo estimado: 15 Minutos", "Total de 1km", "Somente Ida", "R$ 11,50", "Para: Pizzaria Bella Paulista", "Tipo: Alimentação" })
            Assert.Contains(seen, offer);
        Saw(output, ("slide", 1, "ALERT Ooops: Outro entregador já confirmou essa entrega primeiro"), ("yes", 2, "Para: Cartório Brigadeiro"),
            ("tap Cancelar", 1, "[toast] Toque novamente para recusar"), ("tap Cancelar", 1, "(Cancelar (1))"),
            ("tap Cancelar", 2, "Para: Farmácia Consolação"), ("no", 1, "(Aguardo no Ponto 0)"));

        Assert.Equal(4, (int)Delivery(s, 101)["Id_entregador"]);
        Assert.Equal(1, (int)Events(s, "recusa", 103).Single()["Id_usuario"]);
        Assert.Equal((1, 1), ((int)Delivery(s, 102)["Id_entregador"], (int)Delivery(s, 102)["Situacao"]));
    }

    [Fact]
    public void J8_delivery_walks_its_points_checks_distance_and_code_refuses_late_cancel_and_charges_early_cancel()
    {
        using var s = new ServerFixture();
        // Refuses 103 by default?
        var output = Script(s, Searching + "tap Cancelar\ntap Cancelar\nslide\nno\ntap Voltar 1 etapa\n" // nothing before point 0
            + "gps -23.5672 -46.6502\ntap Aguardo no Ponto 0\n" // at the store
            + "tap Vou para Ponto 1\ntap Aguardo no Ponto 1\nno\n" // far from Praça da Sé
            + "gps -23.5503 -46.634\ntap Aguardo no Ponto 1\ntap Voltar 1 etapa\ntap Aguardo no Ponto 1\n"
            + "tap Cancelar\nno\nstep 0\ntap Vou para Ponto 2\ngps -23.5672 -46.6502\ntap Aguardo no Ponto 2\n"
            + "tap Concluir\nanswer ZZZZZ\nyes\ntap Concluir\nanswer A1B2C\nyes\n"
            + "slide\nno\ntap Cancelar\nyes\n");

        Saw(output, ("tap Aguardo no Ponto 1", 1, "ALERT I9: Você não está perto do ponto"),
            ("no", 2, "Destino:\nPonto 1: Praça da Sé 108, Sé, São Paulo\n(Aguardo no Ponto 1)"),
            ("tap Aguardo no Ponto 1", 2, "Aguardando:\nPonto 1: Praça da Sé 108, Sé, São Paulo\n(Vou para Ponto 2)"),
            ("tap Voltar 1 etapa", 1, "Destino:\nPonto 0:"), ("tap Voltar 1 etapa", 2, "Destino:\nPonto 1: Praça da Sé"),
            ("tap Cancelar", 3, "ALERT ATENÇÃO: Não é possível realizar o cancelamento"),
            ("step 0", 1, "[map] centre -23.56720,-46.65020 radius 250m"), ("tap Aguardo no Ponto 2", 1, "(Concluir entrega)"),
            ("tap Concluir", 1, "ALERT Código de verificação:"), ("answer ZZZZZ", 1, "ALERT DaldeVel: Código inválido"),
            ("answer A1B2C", 1, "ALERT DaldeVel: Entrega concluida com sucesso"),
            ("yes", 3, "Para: Farmácia Consolação"), // searching again: offer 102
            ("tap Cancelar", 4, "Será cobrado um valor de R$ 4 pelo cancelamento"), ("yes", 4, "== Buscando =="));
        // The cancelled 102 leaves no step buttons after returning to search.
        Assert.DoesNotContain("(Vou para Ponto", After(output, "yes", 4));

        // The far tap sent nothing; the round trip ended at its point 2 (the store again) with the right code.
        Assert.Equal(new[] { "2 ponto 0", "6 ponto 0", "2 ponto 1", "6 ponto 1", "2 ponto 1", "6 ponto 1", "2 ponto 2", "3 ponto 2" },
            Events(s, "status", 103).Select(e => $"{e["Status"]} {e["Texto"]}"));
        Assert.Equal("código inválido: ZZZZZ", (string)Events(s, "codigo", 103).Single()["Texto"]);
        Assert.Equal(3, (int)Delivery(s, 103)["Situacao"]);
        Assert.Equal(5, (int)Delivery(s, 102)["Situacao"]);
        var paid = s.GetState("payments").AsArray().Where(p => (int)p["Id_delivery"] is 102 or 103).Select(p => $"{p["Id_delivery"]} {p["Valor"]} {p["Tipo"]}");
        // Order follows storage: completion of 103 first, then the cancellation charge on 102.
        Assert.Equal(new[] { "103 22 0", "102 4 1" }, paid);
    }

    [Fact]
    public void J9_open_deliveries_are_listed_switched_and_the_next_one_starts_after_completing()
    {
        using var s = new ServerFixture();
        // Both offers are taken before login, so carlos starts with two open deliveries and the
        // first yes shows them.
        Take(s, 1, 1, 101);
        Take(s, 1, 1, 102);
        var output = Script(s, LogIn() + Masp + "toggle Ativar\nyes\nyes\ntap Entregas\ntap 2\ntap Entregas\ntap 1\n"
            + "tap Aguardo no Ponto 0\ntap Vou para Ponto 1\ngps -23.558 -46.665\ntap Aguardo no Ponto 1\ntap Concluir\nyes\ntap Entregas\n");

        Saw(output, ("yes", 1, "ALERT I9: Você possui entrega em aberto. ID: 101, 102"), ("yes", 2, "Ponto 0: Avenida Paulista 1578"),
            ("tap Entregas", 1, "1. 101 | Pizzaria Bella Paulista\n2. 102 | Farmácia Consolação"),
            ("tap 2", 1, "Ponto 0: Rua da Consolação 2300"), ("tap 1", 1, "Ponto 0: Avenida Paulista 1578"),
            ("yes", 3, "Ponto 0: Rua da Consolação 2300"));
        // The third list comes after 101 was completed, so only 102 remains, renumbered as item 1.
        var list = After(output, "tap Entregas", 3);
        Assert.Contains("1. 102 | Farmácia Consolação", list);
        Assert.DoesNotContain("101 |", list);

        Assert.Equal(3, (int)Delivery(s, 101)["Situacao"]);
        Assert.Equal((1, 1), ((int)Delivery(s, 102)["Id_entregador"], (int)Delivery(s, 102)["Situacao"]));
    }

    [Fact]
    public void J10_route_popup_opens_the_ticked_stops_alerts_when_none_and_calls_the_client()
    {
        using var s = new ServerFixture();
        var output = Script(s, Searching + "tap Tempo estimado\ntap Voltar\nslide\nyes\n"
            + "tap Rota\ncheck 1\ntap Rota\ntap Rota\ncheck 1\ncheck 2\ntap Rota\nyes\ntap Ligar\ntap Voltar\n");

        var panel = After(output, "tap Tempo estimado");
        Assert.Contains("== ListaEnderecosView ==", panel);
        // The address panel opened from an offer has no call button; it appears only once the
        // delivery is taken.
        Assert.DoesNotContain("(Ligar)", panel);
        // Every route link starts at the current GPS position; only waypoints and destination
        // vary.
        const string maps = "[browser] https://www.google.com/maps/dir/?api=1&origin=-23.5614,-46.6559&";
        // The second yes, after the slide, opens the navigator with point 0 as waypoint. The
        // second "tap Rota" follows unticking stop 1, so only the destination is left. By the
        // fourth tap no stop is ticked, which brings up the alert.
        Saw(output, ("yes", 2, maps + "waypoints=-23.5614,-46.6559&destination=-23.558,-46.665&travelmode=driving"),
            ("tap Rota", 1, "(Ligar)"), ("tap Rota", 1, "1. [x] | 0 | Avenida Paulista 1578"), ("tap Rota", 1, "2. [x] | 1 | Rua Haddock Lobo 595"),
            ("tap Rota", 2, maps + "destination=-23.558,-46.665&travelmode=driving"),
            ("tap Rota", 4, "ALERT Ooops: Não há pontos de rota marcados"), ("tap Ligar", 1, "[dialer] (11) 3251-1000"),
            ("tap Voltar", 2, "(Aguardo no Ponto 0)"));

        Assert.Equal((1, 1), ((int)Delivery(s, 101)["Id_entregador"], (int)Delivery(s, 101)["Situacao"]));
    }

    [Fact]
    public void J11_help_without_a_delivery_opens_contact_and_during_one_reports_the_incident()
    {
        using var s = new ServerFixture();
        // Help with no delivery opens the contact screen. During 101, the first no keeps going;
        // the later yes, yes reports an incident, then opens the chat and leaves delivery mode.
        var output = Script(s, LogIn() + "tap 'Me ajuda!'\ntap (11) 90000\ntap contato@\ntap Voltar\n"
            + Masp + "toggle Ativar\nyes\nslide\nno\ntap 'Me ajuda!'\nno\ntap Voltar\ntap 'Me ajuda!'\nyes\nyes\n");

        Saw(output, ("tap 'Me ajuda!'", 1, "== ContatoView =="),
            ("tap (11) 90000", 1, "[browser] https://api.whatsapp.com/send?phone=+5511900000000&text=Olá sou Carlos Souza ID%3A1"),
            ("tap contato@", 1, "[email] contato@empresa.example"), ("tap Voltar", 1, "== Inativo - Honda CG 160 =="),
            // Not an incident after all: the contact popup, and the delivery goes on.
            ("no", 2, "== ContatoView =="), ("tap Voltar", 2, "(Aguardo no Ponto 0)"),
            ("yes", 2, "ALERT Pronto: A central já foi avisada!"),
            ("yes", 3, "[browser] https://api.whatsapp.com/send?phone=+5511900000000"), ("yes", 3, "[off] Ativar modo entregador"));

        // The incident is the single status 7 event on 101, sent by carlos.
        Assert.Equal(1, (int)Events(s, "status", 101).Single(e => (int)e["Status"] == 7)["Id_usuario"]);
        // After the incident 101 has no courier (0).
        Assert.Equal(0, (int)Delivery(s, 101)["Id_entregador"]);
    }

    [Fact]
    public void J22_location_service_sends_the_position_under_an_ongoing_notification_until_desativar()
    {
        using var s = new ServerFixture();
        // Searches far from any offer, so the 16 s wait only exercises the location service, which
        // is then stopped from the notification.
        var output = Script(s, LogIn() + Far + "toggle Ativar\nyes\nwait 16\nnotifications\nnotification Desativar\n");

        Saw(output, ("yes", 1, "[notification] Modo Entregador: Sistema está ativo"), ("notifications", 1, "(ongoing) (Desativar)"),
            ("notification Desativar", 1, "[service] ServLocation stopped"), ("notification Desativar", 1, "== Inativo - Honda CG 160 =="),
            ("notification Desativar", 1, "[off] Ativar modo entregador"));

        var sent = s.GetState("events").AsArray().Single(e => (string)e["Tipo"] == "posicao");
        // Exactly one position event over the wait, carrying carlos's id and the Far coordinates.
        Assert.Equal((1, -23.4, -46.4), ((int)sent["Id_usuario"], (double)sent["Latitude"], (double)sent["Longitude"]));
    }

    [Fact]
    public void J24_map_draws_the_route_and_pin_icons_and_a_marker_tap_toggles_its_info_window()
    {
        using var s = new ServerFixture();
        // The first marker tap shows the info window, "()" in the output, and the info window tap
        // hides it again.
        var output = Script(s, Searching + "marker Haddock\ninfowindow Haddock\n");

        Saw(output, ("yes", 1, "[marker] store.png ID:101 0: Avenida Paulista 1578, Bela Vista, São Paulo at -23.56140,-46.65590"),
            ("yes", 1, "[marker] casa.png ID:101 1: Rua Haddock Lobo 595, Cerqueira César, São Paulo at -23.55800,-46.66500"),
            ("yes", 1, "[route] colour #FF175755 width 5 points: -23.56140,-46.65590 -23.55800,-46.66500\n"),
            ("marker Haddock", 1, "Rua Haddock Lobo 595, Cerqueira César, São Paulo () at"));
        Assert.DoesNotContain("() at", After(output, "infowindow Haddock"));
        // The route is the one the server gave with the offer.
        Assert.Contains("getnewdelivery.php user=1", s.GetState("log").ToString());
    }
}
