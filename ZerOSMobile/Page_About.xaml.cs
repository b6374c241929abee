/*
 * Builds an about screen in code: a product/version line followed by the full text of a software
 * licence agreement, with each paragraph as its own Label appended to ContentStack. The
 * constructor calls the helpers in reading order, and each helper appends immediately, so the
 * order of the calls is the order on screen. Plain lines come from CreateLabel, which sets Text
 * directly. Numbered sub-sections and their follow-on paragraphs instead use a FormattedString, so
 * a bold heading and a regular body can share one wrapped paragraph. All text is white at fixed
 * sizes, so how readable the page is depends on the background set for the page or its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZerOSMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_About : ContentPage
	{		
		/// <summary>
		/// Builds the whole page once, at construction. No state is kept apart from the children of
		/// ContentStack, so changing the text means editing these calls and rebuilding.
		/// </summary>
		public Page_About ()
		{
			// ContentStack is declared in the XAML and assigned by this call, so every helper
			// below depends on it. Moving any Add call above this line would dereference a null
			// layout.
			InitializeComponent ();

            // PRODUCT VERSION GOES HERE
            string strVersion = "ZerOS " + (((App)App.Current).IsRemote ? "Remote" : "Monitor") + ", Version: 4.2.7.14";

            // The string built above picks "Remote" or "Monitor" from IsRemote on the running
            // application. The cast requires App.Current to be this project's App type. The
            // version label is bold at size 16 with no margin, the same style AddSection uses for
            // article headings.
            ContentStack.Children.Add(CreateLabel(strVersion, LayoutOptions.StartAndExpand, 16, FontAttributes.Bold));
            ContentStack.Children.Add(CreateLabel("© 2018 Dallatia. All Rights Reserved.", LayoutOptions.StartAndExpand, 24, FontAttributes.Bold));
            ContentStack.Children.Add(CreateLabel("Dallatia Corporation END-USER LICENSE AGREEMENT", LayoutOptions.StartAndExpand, 24, FontAttributes.Bold));
            // The two preamble paragraphs go through CreateLabel with FontAttributes.None at size
            // 16. That makes them one point larger than the size-15 body text produced by
            // AddSubSection and AddSubSectionContinuation.
            ContentStack.Children.Add(CreateLabel("IMPORTANT, READ CAREFULLY.  THIS END USER LICENSE AGREEMENT (THE \"AGREEMENT\") IS A BINDING CONTRACT BETWEEN YOU, THE END-USER (THE \"LICENSEE\") AND DALLATIA CORPORATION OR ONE OF ITS AFFILIATES (\"DALLATIA\" OR \"LICENSOR\").  BY DOWNLOADING, INSTALLING OR USING THIS SOFTWARE PRODUCT, YOU, THE LICENSEE, ARE AGREEING TO BE BOUND BY THE TERMS, CONDITIONS, AND LIMITATIONS OF THIS AGREEMENT.  YOU SHOULD READ THE TERMS AND CONDITIONS OF THIS AGREEMENT CAREFULLY BEFORE USING THE SOFTWARE.", LayoutOptions.StartAndExpand, 16, FontAttributes.None));
            ContentStack.Children.Add(CreateLabel("EACH DALLATIA LICENSED SOFTWARE PRODUCT MAY INCORPORATE ADDITIONAL TERMS, CONDITIONS, AND LIMITATIONS WHICH MAY BE ATTACHED, LINKED TO, REFERENCED OR OTHERWISE INCORPORATED HEREIN.", LayoutOptions.StartAndExpand, 16, FontAttributes.None));
            // An article heading is a separate sibling label, just like the sub-sections that
            // follow it. The layout has no nesting, so the grouping of 1.x under 1.0 exists only
            // through call order and styling.
            AddSection       ("1.0 Definitions.");
            // Each AddSubSection call produces exactly one Label whose heading and body flow
            // together as a single paragraph. A short body wraps right after the bold heading
            // instead of starting on a new line.
            AddSubSection    ("1.1 Documentation.", "\"Documentation\" means the user guides and manuals for the installation and use of the Software, whether made available over the internet, provided in CD-ROM, hard copy, or other form.");
            AddSubSection    ("1.2 Sofware.", "\"Software\" means the computer software programs for which Licensee is granted a license hereunder, the Documentation therefor and, to the extent available, Updates thereto.  All computer programs are licensed hereunder in object code (machine-readable) form only except that certain software programs may include limited portions in source code (human-readable) form.");
            AddSubSection    ("1.3 Update.", "\"Update\" means: (a) supplemental programs, if and when developed and distributed by Dallatia, that may contain bug fixes or alternate program functions for the Software; and (b) a subsequent release of the Software, if and when developed by Dallatia.  An Update does not include any release, new version, option, or future product, which Dallatia licenses separately.");
            // Second article heading. Its sub-sections follow directly, so inserting a new clause
            // means placing its AddSubSection call between this heading and the next AddSection.
            AddSection       ("2.0 Software Licence.");
            AddSubSection    ("2.1 Ownership.", "Dallatia or its third party licensors retains all title, copyright and other proprietary rights in, and ownership of, the Software regardless of the media upon which the original or any copy may be recorded or fixed.");
            AddSubSection    ("2.2 License Grant.", "Licensee does not acquire any rights, express or implied, other than those expressly granted in this Agreement.  Dallatia grants to Licensee a limited, revocable, non-exclusive, non-assignable license to use the Software in conjunction with the operation of Dallatia products to which the Software pertains or other products as described by Dallatia in the Documentation.");
            // A very long body still produces one Label. It relies on the Label's default word
            // wrapping, since this code sets no LineBreakMode anywhere.
            AddSubSection    ("2.3 Restrictions and Requirements.", "Licensee will not, nor will it permit others to, modify, adapt, decrypt, extract, enhance, translate, reverse engineer, decompile, or disassemble the Software or any component thereof (including the Documentation), or create derivative works based on the Software (including the Documentation), or otherwise attempt to create any source code which is derived from any of the Licensed Software, or otherwise reduce this software to a human perceivable form, except to the extent such foregoing restriction is prohibited by applicable law or applicable open source license to, and only to, any open source software component that is incorporated into the Software (if any).  Licensee shall not alter the Software in any way. Licensee will not use the Software except in conjunction with the operation of Dallatia products to which the Software pertains or other products as described by Dallatia in the Documentation.  Copyright laws and international treaties protect the Software, including the Documentation.  Unauthorized copying of the Software, the Documentation or any part thereof, is expressly prohibited.  Licensee shall not distribute, or otherwise provide to any third party any registration code algorithms, registration codes, encryption keys, or the like used by or in connection with this Software without the prior written permission of Dallatia, nor shall Licensee attempt to create any registration codes, passwords, or the like to allow unauthorized activation of the Licensed Software nor assist others in doing so. Licensee shall not use any registration code algorithms, registration codes, encryption keys, or the like that have not been purchased from Dallatia or an authorized representative of Dallatia. This software is licensed for storage and use in one device only. Licensee shall not install this software package on multiple devices or in multiple locations without purchasing a separate license from Dallatia or a third party authorized by Dallatia. Subject to these restrictions, Licensee may make one (1) copy of the Software solely for backup or archival purposes, and may make one (1) copy of the Documentation for use by Licensee in connection with its authorized use of the Software.  Licensee will number and account for all such copies. All titles, trademarks, and copyright and restricted rights notices included in the Software and Documentation will not be removed and must be reproduced in any copies.  For avoidance of doubt, Seller does not grant Buyer a license to any of Seller’s brands, logos, designs, trade dress, service marks, trademarks, domain names or trade names, in whole or in part.");
            // A continuation paragraph has the same size, colour and weight as a sub-section body
            // but no bold heading. It reads as a further paragraph of the clause above only
            // because it is added immediately after it, so it must stay directly below that
            // AddSubSection call.
            AddSubSectionContinuation ("Licensee agrees to install all corrections of substantial defects, security patches, minor bug fixes and updates, including any enhancements, for the Software in accordance with the instructions and as directed by Dallatia.");
            // Sub-sections keep their numbering only in the heading string. Nothing computes or
            // checks the numbers, so renumbering or reordering clauses means editing these
            // literals by hand.
            AddSubSection    ("2.4 Transfer and Assignment Restrictions.", "Licensee will not sell, resell, assign, lease, sublicense, encumber, or otherwise transfer its interest in this Agreement or in the Software, or the Documentation in whole or in part, or allow any other person or entity, including any parent or subsidiary of Licensee or other subsidiary of Licensee's parent, to copy, distribute, or otherwise transfer the Software without the prior written consent of Dallatia.  Licensee may transfer the Software directly to a third party only in connection with the sale of the Dallatia product in which it is installed or the sale of other products in which it may be permitted to be installed as described by Dallatia in the Documentation.  In the event of such a sale, Licensee may not keep any copies of the Software or any portion thereof, and will require the third party to agree to all the terms herein.");
            AddSubSection    ("2.5 Verification.", "At Dallatia's written request, not more frequently than annually, Licensee will furnish Dallatia with a signed certification verifying that the Software is being used in accordance with the provisions of this Agreement.  Dallatia may audit Licensee's use of the Software.  Any such audit will be conducted during regular business hours at Licensee's facilities and will not unreasonably interfere with Licensee's business activities.");
            // Article headings are bold at 16, one point larger than the bold 15 sub-section
            // headings. That size difference is the only visual cue that separates the two levels.
            AddSection       ("3.0 Termination.");
            AddSubSection    ("3.1 Termination.", "This Agreement and the license granted hereunder automatically terminates if Licensee breaches any provision of this Agreement.  Dallatia may terminate this license at any time with or without cause.");
            AddSubSection    ("3.2 Effect of Termination.", "Immediately upon termination of this Agreement or the license granted hereunder, Licensee will cease using the Software, will delete the Software from its computers and will either return to Dallatia or destroy the Software, Documentation, packaging and all copies thereof.  If Licensee elects to destroy the Software, then Licensee will certify in writing to Dallatia the destruction of the Software upon the request of Dallatia.  Termination of this Agreement and return or destruction of the Software will not limit either party from pursuing other remedies available to it, including injunctive relief.  The parties' rights and obligations under the following sections of this Agreement will survive termination of this Agreement:  Article 1.0, Section 2.1, Section 2.3, Section 2.4, Section 2.5, Article 3.0, Article 4.0 and Article 5.0.");
            AddSection       ("4.0 Infringement and Warranties.");
            AddSubSection    ("4.1 Infringement.", "If Licensee learns of a threat, demand, allegation, or indication that the Software infringes or misappropriates any third party intellectual property rights (including but not limited to any patent, copyright, trademark, trade dress, or trade secret) (\"Intellectual Property Claim\"), Licensee will notify Dallatia promptly of such claim.  Dallatia may, in its sole discretion, elect to assume sole control of the defense and settlement of said Intellectual Property Claim and Licensee will provide reasonable information and assistance to Dallatia for the defense of such claim.");
            AddSubSection    ("4.2 Disclaimer of Warranties.", "THE SOFTWARE IS PROVIDED “AS IS” WITHOUT WARRANTY OF ANY KIND, EITHER EXPRESS OR IMPLIED, INCLUDING WITHOUT LIMITATION ANY IMPLIED WARRANTIES OF CONDITION, UNINTERRUPTED USE, MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE, QUIET ENJOYMENT, OR NON-INFRINGEMENT.  DALLATIA DOES NOT WARRANT THAT THE SOFTWARE WILL BE UNINTERRUPTED, ERROR-FREE OR SECURE FROM UNAUTHORIZED ACCESS.  THE LICENSEE EXPRESSLY ACKNOWLEDGES THAT TO THE EXTENT PERMITTED BY APPLICABLE LAW, THE INSTALLATION AND USE OF THE SOFTWARE IS AT LICENSEE’S SOLE RISK.");
            AddSection       ("5.0 General Provisions.");
            AddSubSection    ("5.1 Update Policy.", "Dallatia may from time to time, but has no obligation to, create Updates of the Software or components thereof.");
            // The liability clause is split into this sub-section plus two continuation calls.
            // Together they produce three separate labels that read as one clause.
            AddSubSection    ("5.2 Limitation on Liability.", "NOTWITHSTANDING ANY PROVISION OF THIS AGREEMENT TO THE CONTRARY, LICENSEE EXPRESSLY UNDERSTANDS AND AGREES THAT DALLATIA, ITS AFFILIATES, AND ITS LICENSORS, WILL NOT BE LIABLE FOR: (A) ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL CONSEQUENTIAL OR EXEMPLARY DAMAGES WHICH MAY BE INCURRED BY LICENSEE OR ANY THIRD PARTY, HOWEVER CAUSED AND UNDER ANY THEORY OF LIABILITY. THIS WILL INCLUDE, BUT NOT BE LIMITED TO, ANY LOSS OF PROFIT (WHETHER INCURRED DIRECTLY OR INDIRECTLY), ANY LOSS OF GOODWILL OR BUSINESS REPUTATION, ANY LOSS OF DATA SUFFERED, COST OF PROCUREMENT OF SUBSTITUTE GOODS OR SERVICES, OR OTHER INTANGIBLE LOSS; (B) ANY LOSS OR DAMAGE WHICH MAY BE INCURRED BY LICENSEE OR ANY THIRD PARTY. THESE LIMITATIONS ON DALLATIA’S LIABILITY WILL APPLY WHETHER OR NOT DALLATIA HAS BEEN ADVISED OF OR SHOULD HAVE BEEN AWARE OF THE POSSIBILITY OF ANY SUCH LOSSES ARISING.");
            AddSubSectionContinuation ("TO THE EXTENT PERMITTED BY LAW, THE TOTAL LIABILITY OF DALLATIA, ITS AFFILIATES, AND ITS LICENSORS, FOR ANY CLAIMS UNDER THESE TERMS, INCLUDING FOR ANY IMPLIED WARRANTIES, IS LIMITED TO THE AMOUNT PAID FOR THE SOFTWARE");
            AddSubSectionContinuation ("THIS SECTION 5.2 STATES DALLATIA'S ENTIRE LIABILITY AND LICENSEE'S SOLE AND EXCLUSIVE REMEDY UNDER THIS AGREEMENT, AND IS SUBJECT TO ALL LIMITATIONS STATED IN SECTION 4.2");
            // The notice clause is followed by address lines. Each line is a separate, indented
            // italic label so the block appears as a postal address under the clause.
            AddSubSection    ("5.3 Notices", "All notices required to be sent hereunder will be in writing and will be deemed to have been given when mailed by first class mail to the address shown below:");
            // Every AddAddressLine call adds one label with a 20-unit left margin. Adding or
            // removing a line of the address block means adding or removing one call here.
            AddAddressLine   ("LICENSE NOTICES");
            AddAddressLine   ("DALLATIA LEGAL DEPARTMENT");
            AddAddressLine   ("Example Plaza");
            AddAddressLine   ("100 Sample Avenue");
            AddAddressLine   ("Sampleton, ST 00000-0000");
            AddAddressLine   ("(555) 010-0100");
            // After the address block, ordinary sub-sections resume. Their labels have no left
            // margin, so they line up with the headings again rather than with the indented
            // address.
            AddSubSection    ("5.4 Severability.", "If any provision of this Agreement is held to be invalid or unenforceable, the remaining provisions of this Agreement will remain in full force.");
            AddSubSection    ("5.5 Waiver.", "The waiver by either party of any default or breach of this Agreement will not constitute a waiver of any other or subsequent default or breach. Failure to enforce or delay in enforcing any provision of this Agreement will not constitute a waiver of any rights under any provisions of this Agreement.");
            AddSubSection    ("5.6 Entire Agreement.", "This Agreement constitutes the complete agreement between the parties and supersedes all prior or contemporaneous agreements or representations, written or oral, concerning the subject matter of this Agreement.  This Agreement may not be modified or amended except in a writing specifically referencing this Agreement and signed by a duly authorized representative of each party.  No other act, document, usage or custom will be deemed to amend or modify this Agreement. Certain components of the Software may also be subject to an a paper or electronic license agreement, the terms of which will be supplemental hereto to the extent not inconsistent herewith.  If a copy of this Agreement in a language other than English is included with the Software or Documentation, it is included for convenience and the English language version of this Agreement will control.");
            AddSubSection    ("5.7 Heirs, Successors, and Assigns", "Each and all of the covenants, terms, provisions and agreements herein contained will be binding upon and inure to the benefit of the parties hereto and, to the extent expressly permitted by this Agreement, their respective heirs, legal representatives, successors and assigns.");
            // Like every other body, this text is displayed as literal characters in a span.
            // Nothing in it is parsed or made tappable.
            AddSubSection    ("5.8 Export Restrictions.", "Licensee agrees to comply fully with all relevant export laws and regulations of the United States and all other countries in the world (the \"Export Laws\") to assure that neither the Software nor any direct product thereof are(I) exported, directly or indirectly, in violation of Export Laws; or(ii) are intended to be used for any purposes prohibited by the Export Laws.Without limiting the foregoing, Licensee will not export or re-export the Software:  (i) to any country to which the U.S.has embargoed or restricted the export of goods or services(see http://www.treasury.gov/resource-center/sanctions/Programs/Pages/Programs.aspx), or to any national of any such country, wherever located, who intends to transmit or transport the Software back to such country; (ii) to any end user who Licensee knows or has reason to know will utilize the Software in the design, development or production of nuclear, chemical or biological weapons; or (iii) to any end-user who has been prohibited from participating in U.S. export transactions by any federal agency of the U.S. government.");
            AddSubSection    ("5.9 U.S. Government Restricted Rights.", "If the Software is licensed to agencies of the U.S. Government, the Software is a \"commercial item\" as that term is defined at 48 C.F.R. § 2.101, consisting of \"commercial computer software\" and \"commercial computer software documentation\", as such terms are used in 48 C.F.R. § 12.212, and is provided to the U.S. Government only as a commercial end item. Consistent with 48 C.F.R. § 12.212 and 48 C.F.R. §§ 227.7202-1 through 227.7202-4, all U.S. Government End Users acquire the Software with only those rights set forth herein. Contractor/ manufacturer is Dallatia Corporation, 100 Sample Avenue, Sampleton, ST 00000.");
            AddSubSection    ("5.10 Third Party Intellectual Property Rights.", "The Software may contain components (including open source software components) that are owned by third parties (\"Third Party Licensors\") and are provided with, incorporated into, or embedded in, the Software pursuant to license arrangements between Dallatia and such third parties.  Third Party Licensor components in the Software are not licensed or warranted under the terms of this document, but are instead subject to the Third Party Licensors’ license agreements.  Licensee will not modify, delete, or obfuscate any copyright or other proprietary rights notices of Third Party Licensors contained in the Software.");
            AddSubSection    ("5.11 Indemnity.", "Licensee shall defend, indemnify and hold Dallatia and its officers, directors, employees, and agents harmless from and against all losses, damages, liabilities, claims, actions, and associated costs and expenses (including reasonable attorneys’ fees and expenses) by reason of injury or death to any person or damage to any tangible or intangible property arising or resulting from the negligence or willful misconduct of the Licensee, its employees, contractors, or agents, in connection with Licensee’s use of Software and Documentation.");
            // Second paragraph of the indemnity clause, added as a continuation so it shares the
            // clause's body style without repeating the heading.
            AddSubSectionContinuation ("Licensee shall be responsible for any breach of this Agreement by its officers, directors, employees, contractors, or agents. Licensee shall defend, indemnify, and hold Dallatia and its officers, directors, employees, and agents harmless from and against any and all losses, damages, liabilities, claims, actions, and associated costs and expenses (including reasonable attorneys’ fees and expenses) arising out of or in connection with any breach of this Agreement.");
            AddSubSection    ("5.12 Open Source Software.", "The Software may contain certain components owned by Dallatia that are provided with, incorporated into, linked to, or embedded in the Software that are subject to third party open source licenses (“Dallatia Open Source Components”).  Dallatia Open Source Components are subject to the open source licenses corresponding to the particular software component. To the extent there are any conflicts between the terms of this Agreement and any open source license corresponding to Dallatia Open Source Components or additional obligations by such open sources license that are not set forth in this Agreement, the terms of the open source license will control.");
            AddSubSection    ("5.13 Confidentiality.", "Licensee acknowledges that confidential aspects of the Software (including any proprietary source code) are a trade secret of Dallatia, the disclosure of which would cause substantial harm to Dallatia that could not be remedied by the payment of damages alone and such confidential aspects of the Software shall not be disclosed to third parties without the prior written consent of Dallatia.  Accordingly, Dallatia will be entitled to preliminary and permanent injunctive and other equitable relief for any breach of this Section 5.12.");
            AddSubSection    ("5.14 Non-Fault Tolerant Program Support.", "The Software may contain support for programs that are not fault tolerant (e.g., JAVA technology) and is not designed, manufactured, or intended for use or resale as online control equipment in hazardous environments requiring fail-safe performance, such as in the operation of nuclear facilities, aircraft navigation or communications systems, air traffic control, direct life support machines, or weapons systems, in which the failure of such software programs could lead directly to death, personal injury, or severe physical or environmental damage.  <em>DALLATIA DISCLAIMS ALL DAMAGES INCLUDING DIRECT, INDIRECT AND CONSEQUENTIAL DAMAGES RELATING TO THE FAILURE OF ANY SUCH SOFTWARE PROGRAMS." );
            // Last clause of the agreement. The closing label added next is the only label here
            // that uses the top and bottom margin arguments.
            AddSubSection    ("5.15 Governing Law.", "This Agreement and any applicable exhibit(s) will be interpreted and enforced in accordance with the laws of the State of Ohio, U.S.A., without regard to choice of law principles.  Licensee consents to the exclusive jurisdiction and venue of the courts of the State of Ohio for any action to enforce of construe the terms of this Agreement.");

            // The optional arguments give left 0, top 20 and bottom 20, so CreateLabel builds
            // Thickness(0, 20, 0, 20). That puts 20 units of space above the closing line,
            // separating it from the last clause, and 20 below it at the end of the stack.
            ContentStack.Children.Add(CreateLabel("Issue Date: 18th April 2018", LayoutOptions.StartAndExpand, 16, FontAttributes.Bold, 0,20,20));
        }

        /// <summary>
        /// Adds one address line as italic size-15 text. Passing 20 as the left argument makes
        /// CreateLabel build Thickness(20, 0, 0, 0), which indents only the left side; top and
        /// bottom keep their default of 0.
        /// </summary>
        private void AddAddressLine(string s)
        {
            ContentStack.Children.Add(CreateLabel(s, LayoutOptions.StartAndExpand, 15, FontAttributes.Italic, 20));
        }

        /// <summary>
        /// Adds an article heading as a bold size-16 label with no margin. It is identical in style
        /// to the version line at the top of the page.
        /// </summary>
        private void AddSection(string header)
        {
            ContentStack.Children.Add(CreateLabel(header, LayoutOptions.StartAndExpand, 16, FontAttributes.Bold));
        }

        /// <summary>
        /// Adds a body-only paragraph. It uses a single-span FormattedString rather than
        /// CreateLabel, so its colour, size and weight come from the span, matching the body span
        /// of AddSubSection.
        /// </summary>
        private void AddSubSectionContinuation(string s)
        {
            // A FormattedString with one span is used so that this paragraph is styled exactly
            // like the second span of AddSubSection. If either helper's span styling changes, the
            // other should be kept in step.
            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span()
            {
                Text = s,
                ForegroundColor = Color.White,
                FontSize = 15,
                FontAttributes = FontAttributes.None
            });
            // Unlike labels from CreateLabel, this Label sets neither HorizontalOptions nor
            // Margin, so it keeps the Label defaults for both. Its text styling comes entirely
            // from the span.
            Label label = new Label()
            {
                 FormattedText = formattedText
            };
            // Appending here puts the paragraph directly after whatever was added last. That is
            // why continuation calls must immediately follow the sub-section they extend.
            ContentStack.Children.Add(label);
        }

        /// <summary>
        /// Adds a numbered clause as one Label with two spans: the heading in bold, then the body
        /// in regular weight. Both spans are white at size 15, so they wrap together as a single
        /// paragraph.
        /// </summary>
        private void AddSubSection(string headerText, string bodyText)
        {
            // Both spans go into one FormattedString so the body continues on the same line as the
            // heading. Two separate labels would always start the body on a new line.
            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span()
            {
                Text = headerText,
                ForegroundColor = Color.White,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            });
            // The leading space separates heading and body. Without it, "1.1 Documentation." would
            // run straight into the opening quote of its body text. An empty bodyText would still
            // add a span holding just that space.
            formattedText.Spans.Add(new Span()
            {
                Text = " "+bodyText,
                ForegroundColor = Color.White,
                FontSize = 15,
                FontAttributes = FontAttributes.None
            });
            // The Label's own TextColor and FontSize are not set. The span values apply to the
            // text, so restyling a sub-section is done on the spans above, not here.
            Label label = new Label()
            {
                FormattedText = formattedText
            };
            // The label joins ContentStack as a sibling of every other paragraph. It has default
            // horizontal options and no margin, the same as continuation paragraphs.
            ContentStack.Children.Add(label);
        }

        /// <summary>
        /// Creates and returns one white Label for plain text without adding it anywhere; every
        /// caller adds the result to ContentStack itself. The margin's right side is always 0, and
        /// the left, top and bottom sides default to 0. For example, the address call passes left
        /// 20 and gets Thickness(20, 0, 0, 0), while the closing call passes 0, 20, 20 and gets
        /// Thickness(0, 20, 0, 20).
        /// </summary>
        private Label CreateLabel(string text, LayoutOptions horzOptions, double fontSize, FontAttributes fontAttr, double left = 0, double top = 0, double bottom = 0)
        {
            // Text is set directly, so the whole label has one weight and size. Paragraphs that
            // mix bold and regular text use the FormattedString helpers instead.
            return new Label
            {
                HorizontalOptions = horzOptions,
                TextColor = Color.White,
                Text = text,
                FontSize = fontSize,
                FontAttributes = fontAttr,
                Margin = new Thickness(left, top, 0, bottom)
            };
        }
    }
}
